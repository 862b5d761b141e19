/*
 * Gathers small runtime helpers: an array comparer, value holders, a duration wrapper, a 32-bit
 * block cipher, a byte store kept in a SecureString, and little-endian byte conversions. The
 * duration wrapper keeps its value as a nullable tick count and sends every conversion between
 * ticks and TimeSpan through TimeSpanInterop, which hands the argument to the engine returned by
 * ResourceBridge.GetEngine. The cipher plugs into SymmetricAlgorithm, so callers get per-key
 * transforms from CreateEncryptor or CreateDecryptor and feed them 4-byte blocks. The byte store
 * and the byte-order helpers share no state with the other types.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

internal static class IntArrays
{
	/// <summary>
	/// Returns true for the same reference, including both null, and false when only one is null or
	/// the lengths differ; otherwise it compares element by element and stops at the first
	/// mismatch, so {1,2} against {1,3} returns false at index 1.
	/// </summary>
	public static bool ArrayEquals(int[] first, int[] second)
	{
		if (first == second)
		{
			return true;
		}
		if (first == null || second == null)
		{
			return false;
		}
		if (first.Length != second.Length)
		{
			return false;
		}
		for (int i = 0; i < first.Length; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}
}
/// <summary>
/// Abstract base whose subclasses supply Element access and IsSameLocation; ValueType is a plain
/// stored Type with no checks on set.
/// </summary>
internal abstract class TypedValue : ManagedReference
{
	private Type valueType;

	public abstract object Element { get; set; }

	public abstract bool IsSameLocation(TypedValue other);

	public Type ValueType
	{
		get
		{
			return valueType;
		}
		set
		{
			valueType = value;
		}
	}
}
internal static class TimeSpanInterop
{
	/// <summary>
	/// Boxes text into a one-element argument array and passes it to the engine's ixwqYE2FAAvE,
	/// together with the stream from ResourceBridge.GetResourceStream and a fixed string key. It
	/// casts the returned object to TimeSpan; the two methods below follow the same pattern with
	/// their own keys and result types.
	/// </summary>
	public static TimeSpan ParseTimeSpan(string text)
	{
		object[] args = new object[1];
		args[0] = text;
		return (TimeSpan)ResourceBridge.GetEngine().ixwqYE2FAAvE(ResourceBridge.GetResourceStream(), "A6iMK=BSfI", args);
	}

	public static long ToTicks(TimeSpan value)
	{
		object[] args = new object[1];
		args[0] = value;
		return (long)ResourceBridge.GetEngine().ixwqYE2FAAvE(ResourceBridge.GetResourceStream(), "C0b.Q=BSfb", args);
	}

	public static TimeSpan FromTicks(long? ticks)
	{
		object[] args = new object[1];
		// ticks is boxed, so a null value becomes a null array element.
		args[0] = ticks;
		return (TimeSpan)ResourceBridge.GetEngine().ixwqYE2FAAvE(ResourceBridge.GetResourceStream(), "TNtl2=BSfX", args);
	}
}
internal struct NullableTimeSpan
{
	/// <summary>
	/// Every accessor rebuilds a TimeSpan from this value through FromTicks, so each query below
	/// costs one engine call.
	/// </summary>
	private long? self;

	public NullableTimeSpan(string duration)
	{
		self = TimeSpanInterop.ToTicks(TimeSpanInterop.ParseTimeSpan(duration));
	}

	public NullableTimeSpan(long ticks)
	{
		// Ticks are 100-nanosecond units, so 10_000_000 stores one second.
		self = TimeSpanInterop.ToTicks(new TimeSpan(ticks));
	}

	public NullableTimeSpan(int hours, int minutes, int seconds)
	{
		// new TimeSpan(1, 30, 0) gives ninety minutes; the TimeSpan constructor throws
		// ArgumentOutOfRangeException when the total is outside TimeSpan's range.
		self = TimeSpanInterop.ToTicks(new TimeSpan(hours, minutes, seconds));
	}

	public NullableTimeSpan(int days, int hours, int minutes, int seconds)
	{
		self = TimeSpanInterop.ToTicks(new TimeSpan(days, hours, minutes, seconds));
	}

	public NullableTimeSpan(int days, int hours, int minutes, int seconds, int milliseconds)
	{
		self = TimeSpanInterop.ToTicks(new TimeSpan(days, hours, minutes, seconds, milliseconds));
	}

	public TimeSpan ToTimeSpan()
	{
		return TimeSpanInterop.FromTicks(self);
	}

	public void SetTimeSpan(TimeSpan value)
	{
		self = TimeSpanInterop.ToTicks(value);
	}

	/// <summary>
	/// Thread-safe getter.
	/// </summary>
	public TimeSpan ReadFenced()
	{
		TimeSpan result = TimeSpanInterop.FromTicks(self);
		// The barrier follows the read, so later memory operations by this thread cannot move
		// ahead of it.
		Thread.MemoryBarrier();
		return result;
	}

	/// <summary>
	/// Thread-safe setter.
	/// </summary>
	public void WriteFenced(TimeSpan value)
	{
		// The barrier precedes the store, so this thread's earlier writes become visible before
		// the new value does.
		Thread.MemoryBarrier();
		self = TimeSpanInterop.ToTicks(value);
	}

	public void Reset()
	{
		// default(TimeSpan) is zero, so this stores the tick form of a zero duration, not null.
		self = TimeSpanInterop.ToTicks(default(TimeSpan));
	}

	/// <summary>
	/// This and the members below rebuild the TimeSpan and delegate to it; the arithmetic ones
	/// return a new TimeSpan and leave the stored value unchanged.
	/// </summary>
	public int GetSpanHash()
	{
		return ToTimeSpan().GetHashCode();
	}

	public bool EqualsSpan(TimeSpan value)
	{
		return ToTimeSpan().Equals(value);
	}

	public bool EqualsObject(object obj)
	{
		return ToTimeSpan().Equals(obj);
	}

	public int CompareSpan(TimeSpan value)
	{
		return ToTimeSpan().CompareTo(value);
	}

	public int CompareObject(object value)
	{
		// TimeSpan.CompareTo(object) throws ArgumentException when value is neither null nor a
		// TimeSpan; null compares as smaller, giving 1.
		return ToTimeSpan().CompareTo(value);
	}

	public string ToText()
	{
		return ToTimeSpan().ToString();
	}

	public string FormatText(string format)
	{
		return ToTimeSpan().ToString(format);
	}

	public string FormatWith(string format, IFormatProvider formatProvider)
	{
		return ToTimeSpan().ToString(format, formatProvider);
	}

	public TimeSpan AddSpan(TimeSpan ts)
	{
		return ToTimeSpan().Add(ts);
	}

	public TimeSpan SubtractSpan(TimeSpan ts)
	{
		return ToTimeSpan().Subtract(ts);
	}

	public TimeSpan DurationOf()
	{
		return ToTimeSpan().Duration();
	}

	public TimeSpan NegateSpan()
	{
		return ToTimeSpan().Negate();
	}

	public long GetTicks()
	{
		return ToTimeSpan().Ticks;
	}

	/// <summary>
	/// Days through Milliseconds are components, not totals: for 1 day 2 hours, GetHours returns 2
	/// while GetTotalHours returns 26.
	/// </summary>
	public int GetDays()
	{
		return ToTimeSpan().Days;
	}

	public int GetHours()
	{
		return ToTimeSpan().Hours;
	}

	public int GetMinutes()
	{
		return ToTimeSpan().Minutes;
	}

	public int GetSeconds()
	{
		return ToTimeSpan().Seconds;
	}

	public int GetMilliseconds()
	{
		return ToTimeSpan().Milliseconds;
	}

	public double GetTotalDays()
	{
		return ToTimeSpan().TotalDays;
	}

	public double GetTotalHours()
	{
		return ToTimeSpan().TotalHours;
	}

	public double GetTotalMinutes()
	{
		return ToTimeSpan().TotalMinutes;
	}

	public double GetTotalSeconds()
	{
		return ToTimeSpan().TotalSeconds;
	}

	public double GetTotalMilliseconds()
	{
		return ToTimeSpan().TotalMilliseconds;
	}
}
/// <summary>
/// A 32-bit block cipher with an 80-bit (10-byte) key, fixed to ECB with no padding; it ignores any
/// IV passed in and cannot generate keys or IVs.
/// </summary>
internal sealed class BlockCipher32 : SymmetricAlgorithm
{
	private sealed class CipherTransform : ICryptoTransform, IDisposable
	{
		/// <summary>
		/// Stored by reference, not copied. Indexes 0 to 9 are read, so a shorter key throws
		/// IndexOutOfRangeException on the first block.
		/// </summary>
		private byte[] key;

		private bool encrypt;

		public int InputBlockSize => 4;

		public int OutputBlockSize => 4;

		public bool CanTransformMultipleBlocks => true;

		public bool CanReuseTransform => true;

		public CipherTransform(byte[] key, bool encrypt)
		{
			this.key = key;
			this.encrypt = encrypt;
		}

		public void Dispose()
		{
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Only whole 4-byte blocks are accepted; a 6-byte input throws before anything is
			// written.
			if (inputCount % 4 != 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			for (int i = 0; i < inputCount; i += 4)
			{
				// Blocks are enciphered independently, so equal plaintext blocks give equal
				// ciphertext blocks.
				CryptBlock(key, inputBuffer, inputOffset + i, outputBuffer, outputOffset + i, encrypt);
			}
			return inputCount;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			// The output is sized to inputCount, so an empty final block returns an empty array;
			// the multiple-of-4 rule still applies.
			byte[] array = new byte[inputCount];
			TransformBlock(inputBuffer, inputOffset, inputCount, array, 0);
			return array;
		}
	}

	/// <summary>
	/// Substitution table indexed with byte values, read four times for each Scramble call.
	/// </summary>
	private static byte[] sBox;

	public BlockCipher32()
	{
		LegalBlockSizesValue = new KeySizes[1]
		{
			new KeySizes(32, 32, 0)
		};
		LegalKeySizesValue = new KeySizes[1]
		{
			new KeySizes(80, 80, 0)
		};
		BlockSizeValue = 32;
		KeySizeValue = 80;
		ModeValue = CipherMode.ECB;
		PaddingValue = PaddingMode.None;
	}

	public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
	{
		return new CipherTransform(key, encrypt: false);
	}

	public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
	{
		return new CipherTransform(key, encrypt: true);
	}

	public override void GenerateIV()
	{
		throw new NotSupportedException();
	}

	public override void GenerateKey()
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Mixes a 16-bit half with four key bytes chosen by round: round r uses bytes 4r, 4r+1, 4r+2
	/// and 4r+3, each modulo 10, so round 3 uses bytes 2, 3, 4 and 5. Each step substitutes a byte
	/// XORed with a key byte, then XORs the result into the next value; the last two results form
	/// the output.
	/// </summary>
	private static ushort Scramble(byte[] key, int round, ushort value)
	{
		byte high = (byte)(value >> 8);
		byte low = (byte)value;
		byte first = (byte)(sBox[low ^ key[4 * round % 10]] ^ high);
		byte second = (byte)(sBox[first ^ key[(4 * round + 1) % 10]] ^ low);
		byte third = (byte)(sBox[second ^ key[(4 * round + 2) % 10]] ^ first);
		byte fourth = (byte)(sBox[third ^ key[(4 * round + 3) % 10]] ^ second);
		return (ushort)((third << 8) + fourth);
	}

	private static void CryptBlock(byte[] key, byte[] input, int inputOffset, byte[] output, int outputOffset, bool encrypt)
	{
		int step;
		int round;
		// Encryption runs rounds 0 up to 23 and decryption runs 23 down to 0, so one loop serves
		// both directions.
		if (encrypt)
		{
			step = 1;
			round = 0;
		}
		else
		{
			step = -1;
			round = 23;
		}
		// Input is read big-endian: bytes 12 34 56 78 give left 0x1234 and right 0x5678.
		ushort left = (ushort)((input[inputOffset] << 8) + input[inputOffset + 1]);
		ushort right = (ushort)((input[inputOffset + 2] << 8) + input[inputOffset + 3]);
		for (int i = 0; i < 12; i++)
		{
			// Each iteration performs two rounds. Each round XORs one half with Scramble of the
			// other half plus the round number, giving 24 rounds in total.
			right = (ushort)(right ^ (Scramble(key, round, left) ^ round));
			round += step;
			left = (ushort)(left ^ (Scramble(key, round, right) ^ round));
			round += step;
		}
		// The halves are written swapped, right first; this swap lets decryption run the same loop
		// with the rounds reversed.
		output[outputOffset] = (byte)(right >> 8);
		output[outputOffset + 1] = (byte)right;
		output[outputOffset + 2] = (byte)(left >> 8);
		output[outputOffset + 3] = (byte)left;
	}
}
/// <summary>
/// Plain holder of a tag byte, a length and an owning FlagBase; nothing ties the three together.
/// </summary>
internal sealed class RecordHeader
{
	private byte tag;

	private int length;

	private FlagBase owner;

	public byte Tag
	{
		get
		{
			return tag;
		}
		set
		{
			tag = value;
		}
	}

	public int Length
	{
		get
		{
			return length;
		}
		set
		{
			length = value;
		}
	}

	public FlagBase Owner
	{
		get
		{
			return owner;
		}
		set
		{
			owner = value;
		}
	}
}
internal sealed class Descriptor : ManagedReference
{
	private int count;

	public int Count
	{
		get
		{
			return count;
		}
		set
		{
			count = value;
		}
	}

	/// <summary>
	/// Copies w from source, then copies Count when source.g is 23; any other g throws
	/// ArgumentOutOfRangeException after w has already been overwritten.
	/// </summary>
	public override StackValue ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(StackValue source)
	{
		w = source.w;
		if (source.g == 23)
		{
			Count = ((Descriptor)source).Count;
		}
		else
		{
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	/// <summary>
	/// Returns a new Descriptor with the same Count and w, leaving this instance unchanged.
	/// </summary>
	public override StackValue ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6AColBbljuUqr7sTOFx9F()
	{
		Descriptor copy = new Descriptor();
		copy.Count = count;
		copy.w = w;
		return copy;
	}
}
/// <summary>
/// Stores each byte as one char in a SecureString, shifted up by one through Encode.
/// </summary>
internal sealed class SecureCharBuffer : IResourceReader, IDisposable
{
	private SecureString buffer = new SecureString();

	public int Position
	{
		get
		{
			// Equals the number of chars stored, so valid read indexes run from 0 to Position-1.
			return buffer.Length;
		}
	}

	public IResourceReader OpenCopy()
	{
		return new SecureCharBuffer();
	}

	public void ReadByte(int index, out byte value)
	{
		if (index < 0 || index >= Position)
		{
			throw new ArgumentOutOfRangeException();
		}
		IntPtr pointer = IntPtr.Zero;
		char c = '\0';
		try
		{
			// The whole string is copied to unmanaged memory for each single-byte read. The copy
			// is UTF-16, so the char for index sits at byte offset index*2.
			pointer = Marshal.SecureStringToGlobalAllocUnicode(buffer);
			c = (char)Marshal.ReadInt16(pointer, index * 2);
			value = Decode(c, index);
		}
		finally
		{
			// Runs even when reading fails: c is passed by ref to hv.lN0X6PmSVYjUWsg7qerE7Ciwf,
			// and the unmanaged copy is zeroed and freed.
			hv.lN0X6PmSVYjUWsg7qerE7Ciwf(ref c);
			if (pointer != IntPtr.Zero)
			{
				Marshal.ZeroFreeGlobalAllocUnicode(pointer);
			}
		}
	}

	public void WriteByte(int index, ref byte value)
	{
		int length = buffer.Length;
		// Overwrites an existing slot, appends at the end, or pads with encoded zeros when index
		// is past the end: with length 2 and index 4, it appends zeros at 2 and 3, then the value
		// at 4.
		while (true)
		{
			if (length > index)
			{
				buffer.SetAt(index, Encode(value, index));
			}
			else if (length == index)
			{
				buffer.AppendChar(Encode(value, length));
			}
			else
			{
				buffer.AppendChar(Encode(0, length));
				length++;
				continue;
			}
			break;
		}
	}

	private static char Encode(byte value, int index)
	{
		// Byte 0 becomes char 1 and byte 255 becomes char 256; index is unused, and Decode
		// subtracts the one back.
		return (char)(ushort)(value + 1);
	}

	private static byte Decode(char value, int index)
	{
		return (byte)(value - 1);
	}

	public void Rewind()
	{
		// Drops Position to zero. Dispose, by contrast, nulls the buffer, after which any other
		// member throws NullReferenceException.
		buffer.Clear();
	}

	public void Dispose()
	{
		buffer.Dispose();
		buffer = null;
	}
}
/// <summary>
/// Plain mutable holder of two signed and four unsigned values; no checks or relationships are
/// enforced between them.
/// </summary>
internal sealed class Counters
{
	private int size;

	private int depth;

	private uint mark;

	private uint flags;

	private uint stamp;

	private uint checksum;

	public int Size
	{
		get
		{
			return size;
		}
		set
		{
			size = value;
		}
	}

	public int Depth
	{
		get
		{
			return depth;
		}
		set
		{
			depth = value;
		}
	}

	public uint Mark
	{
		get
		{
			return mark;
		}
		set
		{
			mark = value;
		}
	}

	public uint Flags
	{
		get
		{
			return flags;
		}
		set
		{
			flags = value;
		}
	}

	public uint Stamp
	{
		get
		{
			return stamp;
		}
		set
		{
			stamp = value;
		}
	}

	public uint Checksum
	{
		get
		{
			return checksum;
		}
		set
		{
			checksum = value;
		}
	}
}
internal static class BitMasks
{
	public static int HighByte(int num)
	{
		// Keeps only the top 8 bits: 0x12345678 gives 0x12000000. The unchecked cast lets the
		// mask's top bit set the sign.
		return num & unchecked((int)0xFF000000u);
	}
}
internal static class ByteOrder
{
	/// <summary>
	/// Writes the lowest byte first whatever the host order, so buf needs four bytes from offset.
	/// </summary>
	public static void WriteInt32LittleEndian(int value, byte[] buf, int offset)
	{
		buf[offset] = (byte)value;
		buf[offset + 1] = (byte)(value >> 8);
		buf[offset + 2] = (byte)(value >> 16);
		buf[offset + 3] = (byte)(value >> 24);
	}

	public static void WriteInt64LittleEndian(long value, byte[] buf, int offset)
	{
		buf[offset] = (byte)value;
		buf[offset + 1] = (byte)(value >> 8);
		buf[offset + 2] = (byte)(value >> 16);
		buf[offset + 3] = (byte)(value >> 24);
		buf[offset + 4] = (byte)(value >> 32);
		buf[offset + 5] = (byte)(value >> 40);
		buf[offset + 6] = (byte)(value >> 48);
		buf[offset + 7] = (byte)(value >> 56);
	}

	public static byte[] Int32ToBytes(int value)
	{
		// BitConverter already yields little-endian bytes on little-endian hosts; other hosts use
		// the manual writer, so the result is always little-endian.
		if (BitConverter.IsLittleEndian)
		{
			return BitConverter.GetBytes(value);
		}
		byte[] array = new byte[4];
		WriteInt32LittleEndian(value, array, 0);
		return array;
	}

	public static byte[] Int64ToBytes(long value)
	{
		if (BitConverter.IsLittleEndian)
		{
			return BitConverter.GetBytes(value);
		}
		byte[] array = new byte[8];
		WriteInt64LittleEndian(value, array, 0);
		return array;
	}

	public static int ReadInt32(byte[] value, int startIndex)
	{
		if (BitConverter.IsLittleEndian)
		{
			return BitConverter.ToInt32(value, startIndex);
		}
		// Assembles little-endian bytes on other hosts: 78 56 34 12 gives 0x12345678.
		return value[startIndex] | (value[startIndex + 1] << 8) | (value[startIndex + 2] << 16) | (value[startIndex + 3] << 24);
	}

	public static long ReadInt64(byte[] value, int startIndex)
	{
		if (BitConverter.IsLittleEndian)
		{
			return BitConverter.ToInt64(value, startIndex);
		}
		uint num = (uint)(value[startIndex] | (value[startIndex + 1] << 8) | (value[startIndex + 2] << 16) | (value[startIndex + 3] << 24));
		uint num2 = (uint)(value[startIndex + 4] | (value[startIndex + 5] << 8) | (value[startIndex + 6] << 16) | (value[startIndex + 7] << 24));
		// Each half is a uint, so widening to ulong zero-extends it and the low word cannot spill
		// sign bits into the high word.
		return (long)(((ulong)num2 << 32) | num);
	}

	public static float ReadSingle(byte[] value, int startIndex)
	{
		// BitConverter is used only when the host is little-endian and SingleConverterFlag.Q is
		// set. Otherwise BinaryReader, which always reads little-endian, decodes the four bytes.
		if (BitConverter.IsLittleEndian && SingleConverterFlag.Q)
		{
			return BitConverter.ToSingle(value, startIndex);
		}
		BinaryReader binaryReader = new BinaryReader(new MemoryStream(value, startIndex, 4, writable: false));
		float result = binaryReader.ReadSingle();
		binaryReader.Close();
		return result;
	}

	public static double ReadDouble(byte[] value, int startIndex)
	{
		// Same choice as ReadSingle, gated by DoubleConverterFlag.Q and reading eight bytes.
		if (BitConverter.IsLittleEndian && DoubleConverterFlag.Q)
		{
			return BitConverter.ToDouble(value, startIndex);
		}
		BinaryReader binaryReader = new BinaryReader(new MemoryStream(value, startIndex, 8, writable: false));
		double result = binaryReader.ReadDouble();
		binaryReader.Close();
		return result;
	}
}
