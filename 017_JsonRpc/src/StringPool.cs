/*
 * Resolves integer ids to strings stored in an embedded manifest resource and caches each result
 * in a concurrent dictionary. GetString answers from the cache without locking; on a miss,
 * LoadString locks the dictionary, opens the resource once, reads its key header and derives a
 * running key, then seeks to the entry for the id and copies out its bytes. XOR keystream,
 * optional decompression and conversion to text run outside the lock on those copies. Once 52
 * entries are cached the stream and keys are released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringPool
{
	[Flags]
	private enum ResourceFlags
	{
		None = 0,
		Loaded = 16
	}

	/// <summary>
	/// Little-endian reader over the resource stream, with a four-byte scratch buffer for
	/// fixed-size reads.
	/// </summary>
	private sealed class ResourceReader
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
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
		/// Fills the scratch buffer with exactly count bytes, looping over partial reads and
		/// throwing EndOfStreamException if the stream ends first.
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
				return;
			}
			do
			{
				read = stream.Read(buffer, offset, count - offset);
				if (read == 0)
				{
					ThrowEndOfStream();
				}
				offset += read;
			}
			while (offset < count);
		}

		/// <summary>
		/// Nulls the field before closing, so a second call finds nothing to close.
		/// </summary>
		public void Release()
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
		/// Unlike Fill, a short stream doesn't throw: the result is trimmed to the bytes actually
		/// read, so asking for 10 with 6 left returns 6.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[count];
			int offset = 0;
			do
			{
				int read = stream.Read(array, offset, count);
				if (read == 0)
				{
					break;
				}
				offset += read;
				count -= read;
			}
			while (count > 0);
			if (offset != array.Length)
			{
				byte[] trimmed = new byte[offset];
				Buffer.BlockCopy(array, 0, trimmed, 0, offset);
				array = trimmed;
			}
			return array;
		}
	}

	private static ResourceReader reader;

	private static byte[] publicKeyToken;

	private static int mode;

	private static int seedKey;

	private static byte[] sharedKey;

	private static ResourceFlags flags;

	private static int salt;

	private static short fixedKeyLength;

	private static ConcurrentDictionary<int, string> strings;

	/// <summary>
	/// Runs before first use; sets the Loaded flag that LoadString tests when setting mode, and
	/// seeds salt.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringPool()
	{
		int seed = -914231791;
		int offset = 389944405 - seed;
		strings = new ConcurrentDictionary<int, string>();
		flags = ResourceFlags.Loaded | flags;
		salt += -~-~~-~-(-~~(seed + -670429664 ^ offset));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		// Lock-free fast path; only misses reach LoadString.
		if (strings.TryGetValue(id, out string value))
		{
			return value;
		}
		return LoadString(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string LoadString(int id, bool cache)
	{
		int baseKey = 1579358609;
		int mixKey = baseKey ^ 820218211;
		bool redirected = false;
		// Loops so that a redirect entry can restart with a new id, checking the cache for that id
		// first.
		while (true)
		{
			string text;
			if (redirected && strings.TryGetValue(id, out text))
			{
				return text;
			}
			int runningKey;
			byte[] entryKey;
			byte[] data;
			int length;
			int currentMode;
			int expected;
			int header;
			int modeOffset;
			byte[] tokenKey;
			// The lock guards the shared reader, its position and the key fields; everything
			// needed later is copied into locals before it is released.
			lock (strings)
			{
				// Reader is null on first use and again after Release, so the resource is reopened
				// on demand.
				if (reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					mode |= baseKey + 859105279 + mixKey;
					StringBuilder name = new StringBuilder();
					int chars = baseKey ^ 1369504512 ^ mixKey;
					name.Append((char)(byte)chars).Append((char)(byte)(chars >> 8)).Append((char)(byte)(chars >> 24)).Append((char)(byte)(chars >> 16));
					chars = baseKey + -1537227042 + mixKey;
					name.Append((char)(byte)(chars >> 24)).Append((char)(byte)(chars >> 8)).Append((char)(byte)(chars >> 16)).Append((char)(byte)chars);
					chars = 1708060974 - baseKey ^ mixKey;
					name.Append((char)(byte)chars).Append((char)(byte)(chars >> 16)).Append((char)(byte)(chars >> 8)).Append((char)(byte)(chars >> 24));
					chars = (baseKey ^ -820218141) + mixKey;
					name.Append((char)(byte)chars);
					Stream resourceStream = assembly.GetManifestResourceStream(name.ToString());
					reader = new ResourceReader(resourceStream);
					short keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~-~~-~(-857471813 - baseKey ^ mixKey)));
					// A zero key length means entries carry their own keys, with a fixed length
					// read next; otherwise one shared key follows and serves every entry.
					if (keyLength == 0)
					{
						fixedKeyLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~-~((baseKey ^ 820218708) - mixKey)));
					}
					else
					{
						sharedKey = reader.ReadBytes(keyLength);
					}
					AssemblyName assemblyName = GetAssemblyName(assembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					// Combines salt, which is zeroed here, with a checksum folded from
					// ChecksumSequence; the result is kept in seedKey for calls that find the
					// reader already open.
					runningKey = salt;
					runningKey ^= -173490862 - baseKey + mixKey;
					salt = 0;
					runningKey ^= (-1990303041 ^ baseKey) - mixKey;
					int seed = 284435852 - baseKey ^ mixKey ^ runningKey;
					int checksum = ((baseKey ^ -820209110) + mixKey) * seed % (baseKey + 306496846 - mixKey);
					int offset = -278755052 - baseKey + mixKey;
					foreach (int item in new SequenceGenerators.ChecksumSequence { Seed = checksum })
					{
						checksum ^= item - offset;
						offset -= 3 + checksum >> 8;
					}
					runningKey ^= ~-(-~-~~-(-~~(baseKey + 506359244 - mixKey)));
					runningKey = checksum + runningKey;
					seedKey = runningKey;
					mode = mode & (baseKey ^ 1058829841 ^ mixKey) ^ -278748381 - baseKey + mixKey;
					if (((int)flags & -~-~~-~-(-~~((820218227 ^ baseKey) - mixKey))) == 0)
					{
						mode = 857538871 + baseKey + mixKey;
					}
				}
				else
				{
					runningKey = seedKey;
				}
				if (mode == (820127037 ^ baseKey) - mixKey)
				{
					char[] fallback = new char[3];
					fallback[0] = (char)(857494997 + baseKey + mixKey);
					fallback[1] = '0';
					fallback[2] = (char)((820218075 ^ baseKey) - mixKey);
					return new string(fallback);
				}
				// The entry's stream position is derived from the id by XOR with constants and the
				// running key.
				int position = id ^ (1220624610 - baseKey ^ mixKey) ^ runningKey;
				position ^= baseKey + 1578211720 - mixKey;
				reader.GetStream().Position = position;
				if (sharedKey != null)
				{
					entryKey = sharedKey;
				}
				else
				{
					short entryKeyLength;
					// A fixed length of -1 means each entry stores its own key length, masked with
					// its position.
					if (fixedKeyLength == -1)
					{
						entryKeyLength = (short)(reader.ReadInt16() ^ (-820216034 ^ baseKey) + mixKey ^ position);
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
						for (int i = 0; i != entryKey.Length; i++)
						{
							// Key bytes are XORed with the bytes of seedKey in turn, low byte
							// first: index 0 uses bits 0–7, index 5 uses bits 8–15.
							entryKey[i] ^= (byte)(seedKey >> ((3 & i) << 3));
						}
					}
				}
				length = reader.ReadInt32() ^ position ^ -~~-(-~-~-~~(baseKey + 717222218 ^ mixKey)) ^ runningKey;
				// One header value marks a redirect: the next four bytes, reassembled in shuffled
				// order and mixed with the running key, give the id to load instead.
				if (length == (baseKey ^ -820218211 | mixKey))
				{
					byte[] target = reader.ReadBytes(4);
					id = baseKey + 1291369302 + mixKey ^ runningKey;
					id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
					redirected = true;
					continue;
				}
				currentMode = mode;
				expected = -855887095 - baseKey - mixKey;
				header = length;
				modeOffset = currentMode - 12;
				// The masked header gives the byte length; flag bits tested after the lock select
				// single-byte text, compression and skipping the cache.
				length &= 1058829980 ^ baseKey ^ mixKey;
				data = reader.ReadBytes(length);
				tokenKey = publicKeyToken;
			}
			bool singleByte = (header & 216246915 - baseKey - mixKey) != 0;
			bool compressed = (header & (baseKey ^ -1327265437 ^ mixKey)) != 0;
			bool transient = (header & -320623997 - baseKey - mixKey) != 0;
			byte[] key = entryKey;
			byte[] buffer = data;
			int count = buffer.Length;
			// A linear congruential state advanced every second byte yields 16 bits, low byte for
			// even positions and high byte for odd; each output byte also mixes in key[1] and 3
			// plus the previous input byte, so every byte depends on the one before it.
			byte keyByte = key[1];
			byte previous = (byte)(11 + count ^ keyByte + 7);
			uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
			ushort stream = 0;
			for (int i = 0; i < count; i++)
			{
				if ((i & 1) == 0)
				{
					state = state * (uint)(baseKey ^ 820038302 ^ mixKey) + (uint)(281286180 + baseKey - mixKey);
					stream = (ushort)(state >> 16);
				}
				byte streamByte = (byte)stream;
				stream >>= 8;
				byte cipher = buffer[i];
				buffer[i] = (byte)(keyByte ^ cipher ^ 3 + previous ^ streamByte);
				previous = cipher;
			}
			data = buffer;
			if (tokenKey != null != !(currentMode == expected))
			{
				for (int i = 0; i < length; i++)
				{
					byte b = tokenKey[7 & i];
					// Each token byte is rotated left by 3 bits, cycling through the first eight
					// token bytes.
					b = (byte)((b << 3) | (b >> 5));
					data[i] = (byte)(data[i] ^ b);
				}
			}
			int size;
			byte[] plain;
			if (!compressed)
			{
				size = length;
				plain = data;
			}
			else
			{
				// Compressed entries start with a four-byte decoded size in shuffled byte order;
				// Decompress fills a buffer of that size from the bytes after it.
				size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
				plain = new byte[size];
				Decompress(data, 4, plain);
			}
			// One byte per char when the single-byte flag is set and the mode matches; otherwise
			// bytes pair up little-endian into UTF-16 chars, so 0x41 0x00 becomes 'A'.
			if (singleByte && modeOffset == expected - 12)
			{
				char[] chars = new char[size];
				for (int i = 0; i < size; i++)
				{
					chars[i] = (char)plain[i];
				}
				text = new string(chars);
			}
			else
			{
				char[] chars = new char[size / 2];
				int index = 0;
				for (int i = 0; i < size; i += 2)
				{
					chars[index++] = (char)(plain[i] | plain[1 + i] << 8);
				}
				text = new string(chars);
			}
			modeOffset += (820218140 ^ baseKey ^ mixKey) + (3 & modeOffset) << 5;
			// If the adjusted mode check fails, the text is replaced by a number built from id and
			// length, formatted with a one-character format string.
			if (modeOffset != expected - 12 + (-857494782 - baseKey - mixKey + (expected - 12 & 3) << 5))
			{
				int number = id + length ^ (baseKey + 279691513 ^ mixKey) ^ modeOffset & -857493616 - baseKey - mixKey;
				StringBuilder format = new StringBuilder();
				int formatChar = baseKey + 278755097 ^ mixKey;
				format.Append((char)(byte)formatChar);
				text = number.ToString(format.ToString());
			}
			// Transient entries and calls with cache false return the text without storing it;
			// stored text is interned.
			if (!transient & cache)
			{
				text = string.Intern(text);
				strings[id] = text;
				// At 52 cached entries the stream and keys are released under the lock; a later
				// miss reopens the resource.
				if (strings.Count == 52)
				{
					lock (strings)
					{
						if (reader != null)
						{
							reader.Release();
							reader = null;
							sharedKey = null;
							publicKeyToken = null;
						}
					}
				}
			}
			return text;
		}
	}

	/// <summary>
	/// Falls back to parsing FullName if GetName throws.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		// An empty token becomes null, so an assembly without one is treated as having no token.
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	/// <summary>
	/// A flag byte governs the next eight items: a clear bit copies one literal, a set bit reads a
	/// two-byte back reference. For bytes 0x0C 0x05 the run is (0x0C &gt;&gt; 2) + 3 = 6 and the
	/// distance is 0x0C05 &amp; 0x3FF = 5, so six bytes are copied from five back, one at a time,
	/// letting overlapping copies repeat data.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] destination)
	{
		int output = 0;
		int flagBit = 128;
		int flagByte = 0;
		int total = destination.Length;
		while (output < total)
		{
			if ((flagBit <<= 1) == 256)
			{
				flagBit = 1;
				flagByte = source[offset++];
			}
			if ((flagByte & flagBit) != 0)
			{
				int run = (source[offset] >> 2) + 3;
				int distance = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				int from = output - distance;
				// A distance reaching before the start of output stops decoding and leaves the
				// rest of destination zero.
				if (from < 0)
				{
					return;
				}
				while ((run = run - 1) >= 0 && output < total)
				{
					destination[output++] = destination[from++];
				}
			}
			else
			{
				destination[output++] = source[offset++];
			}
		}
	}
}
