/*
 * Computes a 64-bit key from this assembly's identity on first use and caches any non-zero result
 * in encoded form. GetKey hashes the public key token, the simple name, RuntimeKey's metadata
 * token and a seed built by the nested Seed classes. It then stores the result in KeyStore, which
 * keeps it only as two ints scrambled by 32 add, shift and xor rounds. GetKey, Load and Store each
 * check the calling assembly and a stack frame through IsTrustedCaller before acting. The lock on
 * the single KeyStore ensures that only one thread computes the key at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class RuntimeKey
{
  /// <summary>
  /// Built with an encoded zero, which Load returns as 0 and GetKey reads as not yet computed.
  /// </summary>
  private static RuntimeKey.KeyStore keyStore = new RuntimeKey.KeyStore();

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static long GetKey()
  {
    // Callers outside this assembly get 0.
    if (Assembly.GetCallingAssembly() != typeof (RuntimeKey).Assembly || !IsTrustedCaller())
      return 0;
    RuntimeKey.KeyStore store = keyStore;
    lock (store)
    {
      long key = keyStore.Load();
      if (key != 0L)
        return key;
      Assembly asm = Assembly.GetExecutingAssembly();
      List<byte> byteList = new List<byte>();
      AssemblyName name;
      try
      {
        name = asm.GetName();
      }
      catch
      {
        name = new AssemblyName(asm.FullName);
      }
      byte[] publicKeyToken = name.GetPublicKeyToken();
      // An empty token and a null token both add no bytes.
      if (publicKeyToken != null && publicKeyToken.Length == 0)
        publicKeyToken = (byte[]) null;
      if (publicKeyToken != null)
        byteList.AddRange((IEnumerable<byte>) publicKeyToken);
      byteList.AddRange((IEnumerable<byte>) Encoding.Unicode.GetBytes(name.Name));
      int token = RuntimeKey.GetTypeToken(typeof (RuntimeKey));
      int seed = RuntimeKey.SeedD.Compute();
      // Token and seed bytes are interleaved: token bits 31-24, seed 7-0, token 23-16, seed 31-24,
      // token 15-8, seed 15-8, token 7-0, seed 23-16.
      byteList.Add((byte) (token >> 24));
      byteList.Add((byte) seed);
      byteList.Add((byte) (token >> 16));
      byteList.Add((byte) (seed >> 24));
      byteList.Add((byte) (token >> 8));
      byteList.Add((byte) (seed >> 8));
      byteList.Add((byte) token);
      byteList.Add((byte) (seed >> 16));
      int count = byteList.Count;
      ulong hash = 0UL;
      // Each byte is added, then spread with a shift-add and a shift-xor, and zeroed after use so
      // the list no longer holds the input. The three steps after the loop mix the last bytes into
      // all bits before the constant XOR.
      for (int index = 0; index != count; ++index)
      {
        hash += (ulong) byteList[index];
        hash += hash << 20;
        hash ^= hash >> 12;
        byteList[index] = (byte) 0;
      }
      hash += hash << 6;
      hash ^= hash >> 22;
      hash += hash << 30;
      key = (long) hash ^ -1684056990524795587L;
      keyStore.Store(key);
      return key;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static bool IsTrustedCaller()
  {
    if (!RuntimeKey.IsCalledFromOwnAssembly())
      return false;
    return true;
  }

  /// <summary>
  /// Frame 0 is this method, frame 1 is IsTrustedCaller, frame 2 is GetKey, Load or Store, and
  /// frame 3 is their caller. NoInlining on all of them keeps that count stable, as
  /// GetCallingAssembly also needs. A missing frame, a method without a declaring type, or a frame
  /// declared by RuntimeMethodHandle fails the check.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static bool IsCalledFromOwnAssembly()
  {
    StackFrame frame = new StackTrace().GetFrame(3);
    MethodBase method = frame == null ? (MethodBase) null : frame.GetMethod();
    Type declaringType = method == (MethodBase) null ? (Type) null : method.DeclaringType;
    if (declaringType == typeof (RuntimeMethodHandle))
      return false;
    if (declaringType == (Type) null)
      return false;
    if (declaringType.Assembly != typeof (RuntimeKey).Assembly)
      return false;
    return true;
  }

  private static int GetTypeToken(Type type)
  {
    return type.MetadataToken;
  }

  /// <summary>
  /// Holds a value only as two encoded 32-bit halves, so the plain key never sits in a field.
  /// </summary>
  private sealed class KeyStore
  {
    private const int Delta = unchecked ((int) 0x9E3779B9);
    private const int KeyWord0 = 0;
    private const int KeyWord1 = 0;
    private const int KeyWord2 = 0;
    private const int KeyWord3 = 0;

    private int encodedLow;
    private int encodedHigh;

    internal KeyStore() => this.Store(0L);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long Load()
    {
      // A failed check returns a fixed non-zero constant instead of the stored value.
      if (Assembly.GetCallingAssembly() != typeof (RuntimeKey.KeyStore).Assembly)
        return 2918384;
      if (!RuntimeKey.IsTrustedCaller())
        return 2918384;
      int[] key = new int[4];
      key[3] = KeyWord3;
      key[1] = KeyWord1;
      key[2] = KeyWord2;
      key[0] = KeyWord0;
      int low = this.encodedLow;
      int high = this.encodedHigh;
      // 0xC6EF3720 is 32 times Delta truncated to 32 bits, the sum Store reaches after 32 rounds.
      // Each round here undoes one of Store's rounds in reverse order, so Load returns exactly the
      // last value Store accepted.
      int sum = unchecked ((int) 0xC6EF3720);
      unchecked
      {
        for (int round = 0; round != 32; ++round)
        {
          high -= (low << 4 ^ low >> 5) + low ^ sum + key[sum >> 11 & 3];
          sum -= Delta;
          low -= (high << 4 ^ high >> 5) + high ^ sum + key[sum & 3];
        }
      }
      // The key words are cleared after use.
      for (int index = 0; index != 4; ++index)
        key[index] = 0;
      return unchecked ((long) ((ulong) high << 32 | (uint) low));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Store(long value)
    {
      // Calls that fail these checks are ignored silently, leaving the stored value unchanged.
      if (Assembly.GetCallingAssembly() != typeof (RuntimeKey.KeyStore).Assembly)
        return;
      if (!RuntimeKey.IsTrustedCaller())
        return;
      int[] key = new int[4];
      key[1] = KeyWord1;
      key[0] = KeyWord0;
      key[2] = KeyWord2;
      key[3] = KeyWord3;
      // The low 32 bits go into low and the high 32 bits into high. Load puts them back in the
      // same order and casts low to uint so its sign does not spill into the upper half.
      int low = (int) value;
      int high = (int) (value >> 32);
      int sum = 0;
      unchecked
      {
        for (int round = 0; round != 32; ++round)
        {
          low += (high << 4 ^ high >> 5) + high ^ sum + key[sum & 3];
          sum += Delta;
          high += (low << 4 ^ low >> 5) + low ^ sum + key[sum >> 11 & 3];
        }
      }
      for (int index = 0; index != 4; ++index)
        key[index] = 0;
      this.encodedLow = low;
      this.encodedHigh = high;
    }
  }

  /// <summary>
  /// Each Seed class mixes the metadata tokens of the Seed classes with constants. The calls run
  /// SeedD, SeedF, SeedC, then SeedB and SeedA, ending in SeedE with no cycle. SeedE uses tokens
  /// only, so the seed is fixed for a given build.
  /// </summary>
  private sealed class SeedA
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Compute()
    {
      return RuntimeKey.Mixer.Mix1(RuntimeKey.GetTypeToken(typeof (SeedB)), RuntimeKey.GetTypeToken(typeof (SeedE)) ^ RuntimeKey.Mixer.Mix2(RuntimeKey.GetTypeToken(typeof (SeedA)), RuntimeKey.Mixer.Mix3(RuntimeKey.GetTypeToken(typeof (SeedF)), RuntimeKey.SeedE.Compute())));
    }
  }

  private sealed class SeedB
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Compute()
    {
      return RuntimeKey.Mixer.Mix3(RuntimeKey.Mixer.Mix1(RuntimeKey.SeedA.Compute() ^ 527758446, RuntimeKey.GetTypeToken(typeof (SeedE))), RuntimeKey.Mixer.Mix2(RuntimeKey.GetTypeToken(typeof (SeedD)) ^ RuntimeKey.GetTypeToken(typeof (SeedF)), -1336232298));
    }
  }

  private sealed class SeedC
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Compute()
    {
      return RuntimeKey.Mixer.Mix2(RuntimeKey.Mixer.Mix2(RuntimeKey.SeedB.Compute(), RuntimeKey.Mixer.Mix1(RuntimeKey.GetTypeToken(typeof (SeedC)), RuntimeKey.SeedA.Compute())), RuntimeKey.GetTypeToken(typeof (SeedF)));
    }
  }

  /// <summary>
  /// GetKey calls this one.
  /// </summary>
  private sealed class SeedD
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Compute()
    {
      return RuntimeKey.Mixer.Mix3(RuntimeKey.Mixer.Mix2(RuntimeKey.GetTypeToken(typeof (SeedA)), RuntimeKey.Mixer.Mix3(RuntimeKey.GetTypeToken(typeof (SeedD)), RuntimeKey.GetTypeToken(typeof (SeedC)))), RuntimeKey.SeedF.Compute());
    }
  }

  private sealed class SeedE
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Compute()
    {
      return RuntimeKey.Mixer.Mix3(RuntimeKey.GetTypeToken(typeof (SeedE)), RuntimeKey.Mixer.Mix1(RuntimeKey.GetTypeToken(typeof (SeedD)),
                   RuntimeKey.Mixer.Mix2(RuntimeKey.GetTypeToken(typeof (SeedA)),
                     RuntimeKey.Mixer.Mix3(RuntimeKey.GetTypeToken(typeof (SeedB)),
                       RuntimeKey.Mixer.Mix1(RuntimeKey.GetTypeToken(typeof (SeedC)), RuntimeKey.GetTypeToken(typeof (SeedF)))))));
    }
  }

  private sealed class SeedF
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int Compute()
    {
      return RuntimeKey.Mixer.Mix1(RuntimeKey.GetTypeToken(typeof (SeedF)), RuntimeKey.Mixer.Mix3(RuntimeKey.Mixer.Mix2(RuntimeKey.GetTypeToken(typeof (SeedC)), RuntimeKey.GetTypeToken(typeof (SeedD))),
               RuntimeKey.Mixer.Mix3(RuntimeKey.GetTypeToken(typeof (SeedB)) ^ -709145712, RuntimeKey.SeedC.Compute())));
    }
  }

  /// <summary>
  /// The unchecked arithmetic wraps on overflow instead of throwing, even in a checked build.
  /// </summary>
  private static class Mixer
  {
    internal static int Mix1(int a, int b)
    {
      return unchecked (a ^ (b + 16857472));
    }

    internal static int Mix2(int a, int b)
    {
      return unchecked ((a - 1634372878) ^ (b + 2121283070));
    }

    internal static int Mix3(int a, int b)
    {
      return unchecked (a ^ ((b - 119932889) ^ (a - b)));
    }
  }
}
