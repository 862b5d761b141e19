/*
 * Computes a 64-bit fingerprint of this assembly and caches it for later calls.
 * ComputeAssemblyHash builds the input from the public key token, the simple name, the metadata
 * token of AssemblyFingerprint and a 32-bit salt, then folds those bytes into one value. That
 * value is stored in a shared BlockMixer, which keeps it scrambled in two int fields and returns
 * it on the next call. Every entry point uses the stack to check that it was reached from code in
 * this assembly, and returns 0 or a fixed number otherwise. The Seed classes and Bits derive the
 * salt from type metadata tokens alone, so it is the same for a given build.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

internal static class AssemblyFingerprint
{
    /// <summary>
    /// Shared cache for the hash. Its constructor stores 0, so a Transform result of 0 means the
    /// hash has not been computed yet.
    /// </summary>
    private static BlockMixer comp = new BlockMixer();

    /// <summary>
    /// NoInlining keeps each checked method in its own stack frame. The fixed frame index in
    /// VerifyStack depends on that.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static long ComputeAssemblyHash()
    {
        // The direct caller must be in this assembly, and TryVerifyCaller also checks this
        // method's caller. On failure 0 is returned and nothing is cached.
        if (Assembly.GetCallingAssembly() != typeof(AssemblyFingerprint).Assembly || !TryVerifyCaller())
            return 0;
        BlockMixer comp = AssemblyFingerprint.comp;
        // Locking on the shared mixer means concurrent first calls compute and store the hash only
        // once.
        lock (comp)
        {
            long num = AssemblyFingerprint.comp.Transform();
            if (num == 0)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                List<byte> list = new List<byte>();
                AssemblyName assemblyName;
                try
                {
                    // If GetName throws, the name is parsed from FullName instead.
                    assemblyName = executingAssembly.GetName();
                }
                catch
                {
                    assemblyName = new AssemblyName(executingAssembly.FullName);
                }
                byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token is treated like a missing one, so an unsigned assembly adds no
                // token bytes.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = null;
                if (publicKeyToken != null)
                    list.AddRange(publicKeyToken);
                list.AddRange(System.Text.Encoding.Unicode.GetBytes(assemblyName.Name));
                int num2 = GetMetaTokenOfType(typeof(AssemblyFingerprint));
                int num3 = SeedH.ComputeH();
                // The four token bytes, from high to low, are interleaved with the salt's bytes,
                // taken in the order 0, 3, 1, 2.
                list.Add((byte)(num2 >> 24));
                list.Add((byte)num3);
                list.Add((byte)(num2 >> 16));
                list.Add((byte)(num3 >> 24));
                list.Add((byte)(num2 >> 8));
                list.Add((byte)(num3 >> 8));
                list.Add((byte)num2);
                list.Add((byte)(num3 >> 16));
                int count = list.Count;
                ulong num4 = 0UL;
                // Each byte is added to the accumulator, then spread with a left-shift add and a
                // right-shift xor. Each list entry is zeroed once it has been consumed.
                for (int i = 0; i != count; i++)
                {
                    num4 += (ulong)list[i];
                    num4 += num4 << 20;
                    num4 ^= num4 >> 12;
                    list[i] = 0;
                }
                // These final shifts spread the last bytes' influence across all 64 bits before
                // the result is XORed with a fixed constant.
                num4 += num4 << 6;
                num4 ^= num4 >> 22;
                num4 += num4 << 30;
                num = (long)num4;
                num ^= 9141133641412088113L;
                // Cached, so later calls skip the byte loop and return the stored value.
                AssemblyFingerprint.comp.Store(num);
            }
            return num;
        }
    }

    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool TryVerifyCaller()
    {
        if (!VerifyStack())
            return false;
        return true;
    }

    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool VerifyStack()
    {
        System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
        // Frame 0 is VerifyStack, frame 1 is TryVerifyCaller, frame 2 is the guarded method and
        // frame 3 is that method's caller.
        System.Diagnostics.StackFrame frame = stackTrace.GetFrame(3);
        System.Reflection.MethodBase method = frame?.GetMethod();
        Type declaringType = method?.DeclaringType;
        // Frame 3 fails the check if its method is declared on RuntimeMethodHandle or in another
        // assembly, or if it has no declaring type. A missing frame gives a null type, so it also
        // fails.
        if (declaringType == typeof(RuntimeMethodHandle))
            return false;
        if (declaringType == null)
            return false;
        if (declaringType.Assembly != typeof(AssemblyFingerprint).Assembly)
            return false;
        return true;
    }

    private static int GetMetaTokenOfType(Type t)
    {
        return t.MetadataToken;
    }

    /// <summary>
    /// Holds one 64-bit value encoded into two ints. Store mixes the halves over 32 rounds with a
    /// fixed four-word key, and Transform runs the same rounds backwards to recover the value.
    /// </summary>
    private sealed class BlockMixer
    {
        private int low;
        private int high;

        internal BlockMixer()
        {
            Store(0);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal long Transform()
        {
            if (Assembly.GetCallingAssembly() != typeof(BlockMixer).Assembly)
                return 2918384L;
            if (!AssemblyFingerprint.TryVerifyCaller())
                return 2918384L;
            int[] array = new int[4];
            array[3] = 0x04040404;
            array[1] = 0x02020202;
            array[2] = 0x03030303;
            array[0] = 0x01010101;
            int num = low;
            int num2 = high;
            int num3 = -1640531527;
            // The round sum starts where Store's sum ends after 32 additions of the step and drops
            // by one step each round, so the Store rounds are undone in reverse order.
            int num4 = -957401312;
            for (int i = 0; i != 32; i++)
            {
                // Because + binds tighter than ^, each update is (shift mix + other half) ^ (sum +
                // key word).
                num2 -= (num << 4 ^ num >> 5) + num ^ num4 + array[num4 >> 11 & 3];
                num4 -= num3;
                num -= (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + array[num4 & 3];
            }
            for (int j = 0; j != 4; j++)
                array[j] = 0;
            // The high half fills the upper 32 bits. The low half is cast to uint so that its sign
            // does not spill into the upper bits.
            ulong num5 = (ulong)num2 << 32;
            num5 |= (uint)num;
            return (long)num5;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Store(long value)
        {
            if (Assembly.GetCallingAssembly() != typeof(BlockMixer).Assembly)
                return;
            if (!AssemblyFingerprint.TryVerifyCaller())
                return;
            int[] array = new int[4];
            array[1] = 0x02020202;
            array[0] = 0x01010101;
            array[2] = 0x03030303;
            array[3] = 0x04040404;
            int num = -1640531527;
            // The low 32 bits go to num2 and the high 32 bits to num3, which matches how Transform
            // rebuilds the long.
            int num2 = (int)value;
            int num3 = (int)(value >> 32);
            int num4 = 0;
            for (int i = 0; i != 32; i++)
            {
                num2 += (num3 << 4 ^ num3 >> 5) + num3 ^ num4 + array[num4 & 3];
                num4 += num;
                num3 += (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + array[num4 >> 11 & 3];
            }
            for (int j = 0; j != 4; j++)
                array[j] = 0;
            low = num2;
            high = num3;
        }
    }

    /// <summary>
    /// The Seed methods call each other without a cycle: H uses A, A uses C, C uses E and B, E uses
    /// B, B uses F, and F uses only metadata tokens. The salt therefore depends on nothing but this
    /// build's tokens.
    /// </summary>
    private sealed class SeedA
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeA()
        {
            return Bits.Combine(
                GetMetaTokenOfType(typeof(SeedA)),
                Bits.Fold(
                    Bits.Mix(GetMetaTokenOfType(typeof(SeedC)), GetMetaTokenOfType(typeof(SeedH))),
                    Bits.Fold(GetMetaTokenOfType(typeof(SeedE)) ^ -1758422048, SeedC.ComputeC()))
            );
        }
    }

    private sealed class SeedB
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeB()
        {
            return Bits.Combine(
                GetMetaTokenOfType(typeof(SeedE)),
                GetMetaTokenOfType(typeof(SeedF)) ^ Bits.Mix(GetMetaTokenOfType(typeof(SeedB)), Bits.Fold(GetMetaTokenOfType(typeof(SeedA)), SeedF.ComputeF()))
            );
        }
    }

    private sealed class SeedC
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeC()
        {
            return Bits.Mix(
                Bits.Mix(SeedE.ComputeE(), Bits.Combine(GetMetaTokenOfType(typeof(SeedC)), SeedB.ComputeB())),
                GetMetaTokenOfType(typeof(SeedA))
            );
        }
    }

    private sealed class SeedE
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeE()
        {
            return Bits.Fold(
                Bits.Combine(SeedB.ComputeB() ^ 527758446, GetMetaTokenOfType(typeof(SeedF))),
                Bits.Mix(GetMetaTokenOfType(typeof(SeedH)) ^ GetMetaTokenOfType(typeof(SeedA)), -1044153124)
            );
        }
    }

    private sealed class SeedF
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeF()
        {
            return Bits.Fold(
                GetMetaTokenOfType(typeof(SeedF)),
                Bits.Combine(
                    GetMetaTokenOfType(typeof(SeedH)),
                    Bits.Mix(
                        GetMetaTokenOfType(typeof(SeedB)),
                        Bits.Fold(GetMetaTokenOfType(typeof(SeedE)), Bits.Combine(GetMetaTokenOfType(typeof(SeedC)), GetMetaTokenOfType(typeof(SeedA))))))
            );
        }
    }

    private static class Bits
    {
        /// <summary>
        /// Evaluates as num ^ (other + constant), because + binds tighter than ^.
        /// </summary>
        internal static int Combine(int num, int other)
        {
            return num ^ other + 345783602;
        }

        internal static int Mix(int num, int other)
        {
            // Evaluates as (num + first constant) ^ (other - second constant).
            return num + 1004858671 ^ other - 1135690996;
        }

        internal static int Fold(int num, int other)
        {
            // Evaluates as num ^ ((other + constant) ^ (num - other)).
            return num ^ (other + 2065398212 ^ num - other);
        }
    }

    private sealed class SeedH
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ComputeH()
        {
            return Bits.Fold
            (
                Bits.Mix
                (
                    GetMetaTokenOfType(typeof(SeedB)),
                    Bits.Fold(GetMetaTokenOfType(typeof(SeedH)), GetMetaTokenOfType(typeof(SeedC)))
                ),
                SeedA.ComputeA()
            );
        }
    }
}
