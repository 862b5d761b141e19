/*
 * Turns integer ids into strings that are stored encoded in an embedded manifest resource, and
 * caches each decoded result. GetString answers from a concurrent cache and otherwise calls
 * Decrypt. Decrypt takes a lock on that cache, opens the resource on first use and derives a key
 * from static state and the calling assembly's public key token. It then seeks to a position
 * computed from the id and decodes that entry, which may redirect to another id, be compressed,
 * and yield single-byte or two-byte characters. ResourceReader supplies the little-endian reads,
 * and the reader and keys are released once twenty strings are cached.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class EncryptedStrings
{
    private static byte[] publicKeyToken;
    private static byte[] sharedKey;
    private static ResourceReader reader;
    private static int seed;
    /// <summary>
    /// Shared by all threads: lookups read it without locking, and Decrypt locks on this same
    /// object so that only one thread uses the resource stream at a time.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache = new ConcurrentDictionary<int, string>();
    private static int mode;
    private static q options = (q)0x10 | options;
    private static int entropy;
    private static short fixedKeyLength;

    /// <summary>
    /// The static constructor adds a value to entropy once, before any member is used; Decrypt
    /// folds entropy into the key during setup and then resets it to zero.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    static EncryptedStrings()
    {
        int first = -606953474;
        int second = 163200143 + first;
        entropy += ~-~-(-~~-~(first ^ 794918463 ^ second));
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        // Fast path that skips the lock; reading a ConcurrentDictionary is safe while another
        // thread writes to it.
        if (cache.TryGetValue(id, out string value))
        {
            return value;
        }
        else
        {
            return Decrypt(id, true);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decrypt(int id, bool cacheResult)
    {
        unchecked
        {
            Assembly executingAssembly;
            // Checked here as well because redirect calls enter Decrypt directly instead of going
            // through GetString.
            if (cache.TryGetValue(id, out string result))
            {
                return result;
            }
            bool lockTaken = false;
            StringBuilder nameBuilder;
            int packed;
            int key;
            // Passing lockTaken lets the finally block release the lock only if it was actually
            // acquired.
            Monitor.Enter(cache, ref lockTaken);
            try
            {
                // One-time setup: this branch runs only while no reader is open, and it stores the
                // seed that later calls reuse.
                if (reader == null)
                {
                    Assembly current = executingAssembly = Assembly.GetExecutingAssembly();
                    Assembly sourceAssembly;
                    try
                    {
                        // The calling assembly supplies the public key token; where that lookup is
                        // unsupported, the executing assembly is used instead.
                        Assembly caller = Assembly.GetCallingAssembly();
                        sourceAssembly = caller;
                    }
                    catch (PlatformNotSupportedException)
                    {
                        Assembly fallback = current;
                        sourceAssembly = fallback;
                    }
                    Assembly resourceAssembly = executingAssembly;
                    // The resource name is rebuilt from three packed integers, taking four
                    // characters from each in a different byte order.
                    nameBuilder = new StringBuilder();
                    packed = -774991563 ^ 606953477 ^ -163200143;
                    nameBuilder.Append((char)(byte)(packed)).Append((char)(byte)(packed >> 24)).Append((char)(byte)(packed >> 16)).Append((char)(byte)(packed >> 8));
                    packed = 507335371 + 606953477 - 163200143;
                    nameBuilder.Append((char)(byte)(packed >> 24)).Append((char)(byte)(packed >> 16)).Append((char)(byte)(packed >> 8)).Append((char)(byte)(packed));
                    packed = -178220316 ^ 606953477 ^ -163200143;
                    nameBuilder.Append((char)(byte)(packed >> 24)).Append((char)(byte)(packed >> 8)).Append((char)(byte)(packed)).Append((char)(byte)(packed >> 16));
                    Stream resourceStream = resourceAssembly.GetManifestResourceStream(nameBuilder.ToString());
                    reader = new ResourceReader(resourceStream);
                    // The first value chooses the key layout: a nonzero length reads one shared
                    // key now, while zero reads a per-entry key length instead.
                    short keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~-~~-~(606953477 + -1142268421 - -163200143)));
                    if (keyLength == 0)
                    {
                        fixedKeyLength = (short)(reader.ReadInt16() ^ (short)(~-(-~-~-~~-~((1005146185 ^ 606953477) + -163200143))));
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(keyLength);
                    }
                    Assembly keyAssembly = sourceAssembly;
                    AssemblyName assemblyName = GetAssemblyName(keyAssembly);
                    publicKeyToken = GetPublicKeyToken(assemblyName);
                    // The key starts from entropy, which is then cleared, and is mixed with
                    // constants, the low 32 bits of f.az() and the hash computed below.
                    key = entropy;
                    entropy = 0;
                    key ^= 606953477 + -1198860358 ^ -163200143;
                    long mixValue = f.az();
                    key ^= (int)((uint)mixValue);
                    key ^= 1247563617 - 606953477 + -163200143;
                    int seedInput = 0;
                    int hash = 0;
                    int offset = 0;
                    int initial = key;
                    int scrambled = 0;
                    int item = 0;
                    w<int> enumerator = null;
                    int start = 0;
                    seedInput = initial;
                    scrambled = (-1744535131 ^ 606953477) - -163200143 ^ seedInput;
                    offset = 0;
                    hash = (82244479 - 606953477 ^ -163200143) * scrambled % ((606953477 ^ -965651263) + 163200143);
                    enumerator = null;
                    offset = 606953477 + -1142299299 ^ -163200143;
                    start = hash;
                    item = 0;
                    enumerator = ((r<int>)new b.d(1142299308 - 606953477 + -163200143) { I = start }).GetEnumerator();
                    try
                    {
                        // Each item is XORed into hash after offset is subtracted from it, and
                        // offset then drops by (3 + hash) >> 8, because + binds tighter than >>.
                        while (enumerator.qstgyz6bkzf88lhshmajnlcjm4cp23bdV6ACNdMmk71wkwHdHj9())
                        {
                            item = enumerator.Q;
                            hash ^= item - offset;
                            offset -= 3 + hash >> 8;
                        }
                    }
                    finally
                    {
                        enumerator?.qc4twxta42rwznme3bxttb8mzvfujw8bV6ACnMniWc7Zo6yUdgasej();
                    }
                    int hashResult = hash;
                    key ^= -~~-(-~-~~(597571687 + 606953477 ^ -163200143));
                    key += hashResult;
                    // Saved so that calls made after setup take the else branch and reuse it as
                    // the key.
                    seed = (int)key;
                    mode &= 199825886 ^ 606953477 + -163200143 ^ 606953477 + -1142292522 - -163200143;
                    if ((options & (q)~-~~-~-(-~~((1005132124 ^ 606953477) + -163200143))) == 0)
                    {
                        mode = 606953477 + -1142272856 ^ -163200143;
                    }
                }
                else
                {
                    key = seed;
                }
                // For this one mode value, a fixed three-character string is returned without
                // touching the resource.
                if (mode == 1142343272 - 606953477 + -163200143)
                {
                    return new string(new char[]
                    {
                        (char)((-1005132182 ^ 606953477) + 163200143),
                        '0',
                        (char)(606953477 + -1142299254 ^ -163200143),
                    });
                }
                // The entry's byte position is derived from the id and the key, so the resource
                // stream must support seeking.
                int position = (int)(id ^ (-1684423771 ^ 606953477) + -163200143 ^ key);
                position ^= 542102711 - 606953477 ^ -163200143;
                reader.BaseStream.Position = position;
                byte[] entryKey;
                if (sharedKey != null)
                {
                    entryKey = sharedKey;
                }
                else
                {
                    short entryKeyLength;
                    // A fixed length of -1 means each entry stores its own key length ahead of its
                    // data.
                    if (fixedKeyLength == -1)
                    {
                        entryKeyLength = (short)(reader.ReadInt16() ^ (1005165105 ^ 606953477) + -163200143 ^ position);
                    }
                    else
                    {
                        entryKeyLength = fixedKeyLength;
                    }
                    if (entryKeyLength == 0)
                    {
                        entryKey = null;
                    }
                    else
                    {
                        entryKey = reader.ReadBytes(entryKeyLength);
                        // Each key byte is XORed with one byte of seed, cycling through its four
                        // bytes: i = 5 gives (5 & 3) << 3 = 8, which selects the second-lowest
                        // byte.
                        for (int i = 0; i != entryKey.Length; i++)
                        {
                            entryKey[i] ^= (byte)(seed >> ((i & 3) << 3));
                        }
                    }
                }
                int header = reader.ReadInt32() ^ position ^ -~~-~-~-(-~~(-254782083 + 606953477 + 163200143)) ^ key;
                // This header value marks a redirect: four bytes are reassembled in a mixed byte
                // order into another id, and that entry is decoded with caching off. The nested
                // call relies on Monitor being re-entrant for the lock this thread already holds.
                if (header == (606953477 ^ 1005132066) + -163200143)
                {
                    byte[] redirect = reader.ReadBytes(4);
                    id = 606953477 + -805292347 ^ -163200143 ^ (int)key;
                    id = ((redirect[2] | (redirect[3] << 16) | (redirect[0] << 8) | (redirect[1] << 24))) ^ -id;
                    return Decrypt(id, false);
                }
                int currentMode = mode;
                int expectedMode = (1003389610 ^ 606953477) + -163200143;
                int flags = header;
                int modeCheck = currentMode - 12;
                // The masked header gives the payload length in bytes, while flags keeps the full
                // value for the three option bits tested below.
                header &= -873863855 + 606953477 ^ -163200143;
                byte[] data = reader.ReadBytes(header);
                byte[] token = publicKeyToken;
                bool isAscii = (flags & (-454621412 ^ 606953477 + 163200143)) != 0;
                bool isCompressed = (flags & 606953477 + -68557486 ^ -163200143) != 0;
                bool skipCache = (flags & -1005184338 ^ 606953477 + -163200143) != 0;
                byte[] keyBytes = entryKey;
                byte[] buffer = data;
                byte[] keyData = keyBytes;
                byte cipherByte = 0;
                ushort keyStream = 0;
                uint state = 0;
                byte streamByte = 0;
                int index = 0;
                byte keySeed = 0;
                int length = 0;
                byte previous;
                // The entry key must hold at least three bytes: bytes 0 and 2 seed the state, and
                // byte 1 is XORed into every output byte.
                keySeed = keyData[1];
                length = buffer.Length;
                previous = (byte)(length + 11 ^ keySeed + 7);
                state = (keyData[0] | (((uint)keyData[2]) << 8)) + (((uint)previous) << 3);
                keyStream = 0;
                index = 0;
                // Each even index steps the linear congruential state and takes its high 16 bits;
                // that index uses the low byte and the next index uses the high byte. Every output
                // byte also depends on the previous encoded byte, so the bytes must be decoded in
                // order.
                for (; index < length; ++index)
                {
                    if ((1 & index) == 0)
                    {
                        state = state * (uint)(((-1005245743 ^ 606953477) + 163200143)) + (uint)(606953477 + -79718489 - -163200143);
                        keyStream = (ushort)(state >> 16);
                    }
                    streamByte = (byte)keyStream;
                    keyStream >>= 8;
                    cipherByte = buffer[index];
                    buffer[index] = (byte)(keySeed ^ cipherByte ^ (previous + 3) ^ streamByte);
                    previous = cipherByte;
                }
                data = buffer;
                // Each token byte is rotated left by three bits, and the token repeats every eight
                // positions; for example, 0x81 becomes 0x0C.
                if (token != null && currentMode != expectedMode)
                {
                    for (int j = 0; j < header; ++j)
                    {
                        byte tokenByte = token[7 & j];
                        tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
                        data[j] ^= tokenByte;
                    }
                }
                byte[] plain;
                int plainLength;
                if (isCompressed)
                {
                    // A compressed payload starts with the output length in four bytes, byte 1
                    // most significant, then bytes 0, 3 and 2, and the compressed data follows
                    // from offset 4.
                    plainLength = (data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24));
                    plain = new byte[plainLength];
                    Decompress(data, 4, plain);
                }
                else
                {
                    plainLength = header;
                    plain = data;
                }
                // Single-byte text maps each byte to one character; otherwise each pair of bytes
                // forms one little-endian UTF-16 unit, so plainLength must be even in that case.
                if (isAscii && modeCheck == expectedMode - 12)
                {
                    char[] chars = new char[plainLength];
                    for (int k = 0; k < plainLength; ++k)
                    {
                        chars[k] = (char)plain[k];
                    }
                    result = new string(chars);
                }
                else
                {
                    char[] wideChars = new char[plainLength / 2];
                    int charIndex = 0;
                    for (int m = 0; m < plainLength; m += 2)
                    {
                        wideChars[charIndex++] = (char)(plain[m] | (plain[m + 1] << 8));
                    }
                    result = new string(wideChars);
                }
                // If the adjusted mode check doesn't match, the text is replaced by a number
                // formatted with a one-character format string.
                modeCheck += (606953477 ^ -1005132115 ^ -163200143) + (3 & modeCheck) << 5;
                if (modeCheck != expectedMode - 12 + (-82249373 + 606953477 + -163200143 + ((expectedMode - 12) & 3) << 5))
                {
                    int fallbackValue = header + id ^ (606953477 ^ -1006088118) + 163200143 ^ (int)modeCheck & 606953477 + -82248207 - -163200143;
                    nameBuilder = new StringBuilder();
                    packed = 606953477 ^ -1005132150 ^ -163200143;
                    nameBuilder.Append((char)(byte)(packed));
                    result = fallbackValue.ToString(nameBuilder.ToString());
                }
                // Only entries without the skip flag, reached from non-redirect calls, are
                // interned and stored; the non-short-circuit & evaluates both sides.
                if (!skipCache & cacheResult)
                {
                    result = string.Intern(result);
                    cache[id] = result;
                    // At exactly twenty cached strings, the reader, shared key and token are
                    // released; the nested lock succeeds because this thread already holds it.
                    if (cache.Count == 20)
                    {
                        lock (cache)
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader = null;
                                sharedKey = null;
                                publicKeyToken = null;
                            }
                        }
                    }
                }
                return result;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(cache);
                }
            }
        }
    }

    /// <summary>
    /// If GetName throws for any reason, the name is parsed from FullName instead.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        AssemblyName result;
        try
        {
            AssemblyName name = assembly.GetName();
            result = name;
        }
        catch
        {
            AssemblyName parsed = new AssemblyName(assembly.FullName);
            result = parsed;
        }

        return result;
    }

    /// <summary>
    /// An empty token, which is what an unsigned assembly reports, becomes null so that Decrypt
    /// skips the token XOR step.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        if (token != null)
        {
            if (token.Length == 0)
            {
                token = null;
            }
        }
        return token;
    }

    /// <summary>
    /// Expands a back-reference scheme into target until target is full. A control byte is read
    /// before every eight items, with bit moving from 1 to 128. A clear bit copies one literal
    /// byte; a set bit reads two bytes, giving count = high six bits + 3 and distance = low ten
    /// bits. For example, 0x0C 0x02 gives count 6 and distance 2, repeating the last two bytes
    /// three times, since the copy runs byte by byte and may overlap.
    /// </summary>
    private static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int targetIndex = 0;
        int bit = 0;
        int copyIndex;
        int control = 0;
        // Starting at 128 makes the first shift reach 256, which loads the first control byte.
        bit = 128;
        int targetLength = target.Length;
        while (targetIndex < targetLength)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                control = source[sourceIndex++];
            }
            if ((control & bit) != 0)
            {
                int count = (source[sourceIndex] >> 2) + 3;
                int distance = ((source[sourceIndex] << 8) | source[sourceIndex + 1]) & 1023;
                sourceIndex += 2;
                copyIndex = targetIndex - distance;
                // A distance that reaches before the start stops decoding and leaves the rest of
                // target as zeros.
                if (copyIndex < 0)
                {
                    return;
                }
                while ((count = count - 1) >= 0 && targetIndex < targetLength)
                {
                    target[targetIndex++] = target[copyIndex++];
                }
            }
            else
            {
                target[targetIndex++] = source[sourceIndex++];
            }
        }
    }

    /// <summary>
    /// Reads little-endian values from the resource stream through a four-byte scratch buffer.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceReader(Stream source)
        {
            stream = source;
            buffer = new byte[4];
        }

        public Stream BaseStream
        {
            get
            {
                Stream result = this.stream;
                return result;
            }
        }

        public short ReadInt16()
        {
            Fill(2);
            // Little-endian: the bytes 0x34 then 0x12 give 0x1234.
            return (short)(buffer[0] | (buffer[1] << 8));
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops until count bytes have arrived and throws EndOfStreamException if the stream ends
        /// first; count must not exceed the four-byte buffer.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }

                buffer[0] = (byte)read;
            }
            else
            {
                do
                {
                    read = stream.Read(buffer, offset, (count - offset));
                    if (read == 0)
                    {
                        ThrowEndOfStream();
                    }

                    offset += read;
                }
                while (offset < count);
            }
        }

        /// <summary>
        /// Clears the fields before closing, so any later read on this reader fails instead of
        /// using a closed stream.
        /// </summary>
        public void Close()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }

            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, this doesn't throw when data runs out: the result is trimmed to the bytes
        /// actually read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }

                total += read;
                count -= read;
            }
            while (count > 0);
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }

            return result;
        }
    }
}
