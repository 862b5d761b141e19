/*
 * Produces a 64-bit value derived from this assembly's identity: its public key token, its name,
 * and metadata tokens of nested types mixed by the MetadataTokenMix classes and SeedMixer.
 * ComputeIdentityHash builds a byte list, hashes it, XORs in a constant and caches the result in
 * the shared TeaCipher, which keeps it only in enciphered form. ComputeIdentityHash, Encrypt and
 * Decrypt each check that their caller lives in this assembly, both with
 * Assembly.GetCallingAssembly and with a stack-frame check, and yield a fixed value instead when
 * it does not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable 0162, 0169, 0414, 0219, 0659, 1591

static class AssemblyIdentityHasher
{
    /// <summary>
    /// Shared cache and lock object. Its constructor stores zero, which ComputeIdentityHash reads
    /// back as "not computed yet".
    /// </summary>
    static TeaCipher rng = new TeaCipher();

    /// <summary>
    /// NoInlining keeps this method as its own stack frame, which both GetCallingAssembly and the
    /// frame index used in VerifyValidityOfCallingMethod depend on. Returns 0 to a caller from
    /// another assembly or to one that fails the stack check.
    /// </summary>
    [MethodImpl( MethodImplOptions.NoInlining )]
    internal static Int64 ComputeIdentityHash()
    {
        if ( Assembly.GetCallingAssembly() != typeof( AssemblyIdentityHasher ).Assembly || !VerifyValidityOfSecondaryRequest() )
            return 0;

        lock ( rng )
        {
            // A nonzero cached value is returned as is. A hash that came out as exactly zero would
            // be recomputed on every call, with the same result.
            Int64 num1 = rng.Decrypt();

            if ( num1 != 0 )
                return num1;

            List<byte> list1;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            list1 = new List<byte>();

            AssemblyName executingAssemblyName;
            // If GetName throws, the name is rebuilt by parsing FullName, so Name and the public
            // key token are still available.
            try
            {
                executingAssemblyName = executingAssembly.GetName();
            }
            catch
            {
                executingAssemblyName = new AssemblyName( executingAssembly.FullName );
            }

            byte[] aPublicKeyToken = executingAssemblyName.GetPublicKeyToken();

            if ( aPublicKeyToken != null && aPublicKeyToken.Length == 0 )
                aPublicKeyToken = null;

            if ( aPublicKeyToken != null )
            {
                list1.AddRange( aPublicKeyToken );
            }

            // Add name
            list1.AddRange( Encoding.Unicode.GetBytes( executingAssemblyName.Name ) );

            // Add module id information
            int num2 = GetTokenOf( typeof( AssemblyIdentityHasher ) );
            // num2 is the TypeDef token of this class, and num3 is a seed from the
            // MetadataTokenMix chain (E calls C, C calls D, D calls A and B, A calls B, B calls
            // F). Renumbering any of these nested types therefore changes the hash.
            int num3 = MetadataTokenMixE.ComputeSeedE();

            // The two ints are interleaved a byte at a time, starting with num2's high byte. For
            // example, num2 = 0x02000005 contributes 0x02, 0x00, 0x00, 0x05 at the 1st, 3rd, 5th
            // and 7th of these positions.
            list1.Add( (byte) ( num2 >> 24 ) );
            list1.Add( (byte) num3 );
            list1.Add( (byte) ( num2 >> 16 ) );
            list1.Add( (byte) ( num3 >> 24 ) );
            list1.Add( (byte) ( num2 >> 8 ) );
            list1.Add( (byte) ( num3 >> 8 ) );
            list1.Add( (byte) num2 );
            list1.Add( (byte) ( num3 >> 16 ) );

            int aCount = list1.Count;

            UInt64 aHashCode = 0;

            // One-at-a-time style 64-bit mixing. Starting from 0, the byte 1 gives 1, then 1 + (1
            // << 20) = 1048577, then 1048577 ^ 256 = 1048833. Each list entry is cleared once
            // consumed, so the input bytes do not stay in the list.
            for ( int i = 0; i != aCount; ++i )
            {
                aHashCode += list1[i];
                aHashCode += ( aHashCode << 20 );
                aHashCode ^= ( aHashCode >> 12 );

                list1[i] = 0;
            }

            aHashCode += ( aHashCode << 6 );
            aHashCode ^= ( aHashCode >> 22 );
            aHashCode += ( aHashCode << 30 );

            Int64 num4 = (Int64) aHashCode;
            num4 ^= unchecked( 4815878261602759969L );

            rng.Encrypt( num4 );

            return num4;
        }
    }


    #region Verify validity of secondary request

    [MethodImpl( MethodImplOptions.NoInlining )]
    static bool VerifyValidityOfSecondaryRequest()
    {
        if ( !VerifyValidityOfCallingMethod() )
            return false;

        return true;
    }

    [MethodImpl( MethodImplOptions.NoInlining )]
    static bool VerifyValidityOfCallingMethod()
    {
        // Frame 0 is this method, 1 is VerifyValidityOfSecondaryRequest (both NoInlining so the
        // count holds), 2 is ComputeIdentityHash, Encrypt or Decrypt, and 3 is its caller. For the
        // cipher calls made from ComputeIdentityHash, frame 3 is ComputeIdentityHash itself; for
        // the constructor's Encrypt, it is the TeaCipher constructor.
        StackTrace stackTrace = new StackTrace();

        StackFrame stackFrame = stackTrace.GetFrame( 3 );
        MethodBase aCallingMethod = stackFrame == null ? null : stackFrame.GetMethod();

        Type aDeclaringType = aCallingMethod == null ? null : aCallingMethod.DeclaringType;

        if ( aDeclaringType == typeof( RuntimeMethodHandle ) )
            return false;

        if ( aDeclaringType == null )
        {
            return false;
        }

        // Only a frame whose declaring type belongs to this assembly passes. A missing frame, a
        // method with no declaring type, or a RuntimeMethodHandle frame all fail.
        if ( aDeclaringType.Assembly != typeof( AssemblyIdentityHasher ).Assembly )
        {
            return false;
        }

        return true;
    }

    #endregion

    static int GetTokenOf( Type aType )
    {
        Type t = aType;

        return t.MetadataToken;
    }

    /// <summary>
    /// Each MetadataTokenMix class combines metadata tokens of the nested types with fixed
    /// constants through SeedMixer. None holds state, so a seed is the same on every call as long
    /// as the tokens do not change.
    /// </summary>
    sealed class MetadataTokenMixA
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static int ComputeSeedA()
        {
            return SeedMixer.MixCombine( SeedMixer.MixLeft( MetadataTokenMixB.ComputeSeedB() ^ 527758446,
                AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixF ) ) ),
                SeedMixer.MixRight( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixE ) ) ^ AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixC ) ), -239940925 ) );
        }
    }

    sealed class MetadataTokenMixB
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static int ComputeSeedB()
        {
            return SeedMixer.MixLeft( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixA ) ),
                AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixF ) ) ^ SeedMixer.MixRight( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixB ) ),
                SeedMixer.MixCombine( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixC ) ), MetadataTokenMixF.ComputeSeedF() ) ) );
        }
    }

    /// <summary>
    /// Int mixers with fixed offsets; for example, MixLeft(0, 0) is 1043791046 and MixCombine(0, 0)
    /// is -965709278.
    /// </summary>
    static class SeedMixer
    {
        internal static int MixLeft( int num1, int num2 )
        {
            return num1 ^ ( num2 + 1043791046 );
        }

        internal static int MixRight( int num1, int num2 )
        {
            return ( num1 + 223958666 ) ^ ( num2 - 295553259 );
        }

        internal static int MixCombine( int num1, int num2 )
        {
            return num1 ^ ( ( num2 - 965709278 ) ^ ( num1 - num2 ) );
        }
    }

    /// <summary>
    /// Holds one 64-bit value as two enciphered 32-bit halves, using an XTEA-style 32-round
    /// Feistel. Decrypt runs Encrypt's rounds backwards with the same expressions, so any change to
    /// a round, shift or key index must be made in both methods.
    /// </summary>
    sealed class TeaCipher
    {
        // placeholder key words
        const int KeyWord0 = 0x00000000;
        const int KeyWord1 = 0x00000000;
        const int KeyWord2 = 0x00000000;
        const int KeyWord3 = 0x00000000;

        int mValLow;
        int mValHigh;

        internal TeaCipher()
        {
            Encrypt( 0 );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        internal Int64 Decrypt()
        {
            // A foreign or failing caller gets a fixed nonzero value rather than the stored one.
            if ( Assembly.GetCallingAssembly() != typeof( TeaCipher ).Assembly )
                return 2918384;

            if ( !VerifyValidityOfSecondaryRequest() )
                return 2918384;

            int[] key = new int[4];

            key[3] = KeyWord3;
            key[1] = KeyWord1;
            key[2] = KeyWord2;
            key[0] = KeyWord0;
            int valLow = mValLow;
            int valHigh = mValHigh;
            int delta = unchecked( (int) 0x9E3779B9 );
            // Starts where Encrypt ended: 32 additions of delta 0x9E3779B9 wrap to 0xC6EF3720.
            // Each round then undoes Encrypt's two steps in reverse order.
            int sum = unchecked( (int) 0xC6EF3720 );
            for (int i = 0; i != 32; ++i)
            {
                valHigh -= ( valLow << 4 ^ valLow >> 5 ) + valLow ^ sum + key[sum >> 11 & 3];
                sum -= delta;
                valLow -= ( valHigh << 4 ^ valHigh >> 5 ) + valHigh ^ sum + key[sum & 3];
            }
            for (int i = 0; i != 4; ++i)
            {
                key[i] = 0;
            }

            // valHigh fills the upper 32 bits. Casting valLow to UInt32 before the OR stops sign
            // extension from overwriting them when valLow is negative.
            UInt64 res = unchecked( (UInt64) valHigh << 32 );
            res |= unchecked( (UInt32) valLow );

            return unchecked( (Int64) res );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        internal void Encrypt( Int64 aValue )
        {
            if ( Assembly.GetCallingAssembly() != typeof( TeaCipher ).Assembly )
                return;

            if ( !VerifyValidityOfSecondaryRequest() )
                return;

            int[] key = new int[4];

            key[1] = KeyWord1;
            key[0] = KeyWord0;
            key[2] = KeyWord2;
            key[3] = KeyWord3;
            int sum;
            int valLow;
            int valHigh;
            int n;
            int i;
            int delta = unchecked( (int) 0x9E3779B9 );

            // The truncating cast keeps the low 32 bits, and the shift extracts the high 32.
            valLow = (Int32) aValue;
            valHigh = (Int32) ( aValue >> 32 );
            sum = 0;
            for ( n = 0; n != 32; ++n )
            {
                valLow += ( valHigh << 4 ^ valHigh >> 5 ) + valHigh ^ sum + key[sum & 3];
                sum += delta;
                valHigh +=
                    ( valLow << 4 ^ valLow >> 5 ) + valLow ^ sum + key[sum >> 11 & 3];
            }
            for ( i = 0; i != 4; ++i )
            {
                key[i] = 0;
            }

            mValLow = valLow;
            mValHigh = valHigh;
        }
    }

    sealed class MetadataTokenMixC
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static int ComputeSeedC()
        {
            return SeedMixer.MixLeft( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixC ) ),
                SeedMixer.MixCombine( SeedMixer.MixRight( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixD ) ), AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixE ) ) ),
                SeedMixer.MixCombine( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixA ) ) ^ 338700890, MetadataTokenMixD.ComputeSeedD() ) ) );
        }
    }

    sealed class MetadataTokenMixD
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static int ComputeSeedD()
        {
            return SeedMixer.MixRight( SeedMixer.MixRight( MetadataTokenMixA.ComputeSeedA(),
                SeedMixer.MixLeft( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixD ) ), MetadataTokenMixB.ComputeSeedB() ) ),
                AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixC ) ) );
        }
    }

    sealed class MetadataTokenMixE
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static int ComputeSeedE()
        {
            return SeedMixer.MixCombine( SeedMixer.MixRight( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixB ) ),
                SeedMixer.MixCombine( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixE ) ), AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixD ) ) ) ),
                MetadataTokenMixC.ComputeSeedC() );
        }
    }

    sealed class MetadataTokenMixF
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static int ComputeSeedF()
        {
            return SeedMixer.MixCombine( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixF ) ),
                SeedMixer.MixLeft( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixE ) ),
                SeedMixer.MixRight( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixB ) ),
                SeedMixer.MixCombine( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixA ) ),
                SeedMixer.MixLeft( AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixD ) ), AssemblyIdentityHasher.GetTokenOf( typeof( MetadataTokenMixC ) ) ) ) ) ) );
        }
    }
}
