using System;
using System.Collections.Generic;
using System.Reflection;

// Stand-ins for the value, reference and key types only the licence checker's hidden bytecode interpreter
// names: the members its files use, holding defaults; they run, derive
// and decode nothing, and leave the licence check closed.
internal sealed class Int32Variant : StackValue
{
	public new int Value;
	public Int32Variant() : base(1) { }
	public Int32Variant(int value) : this() { Value = value; }
}
internal sealed class UInt32Value : StackValue { public uint UInt32Value2; public UInt32Value() : base(3) { } }
internal sealed class DoubleValue : StackValue { public double DoubleValue2; public DoubleValue() : base(8) { } }
internal sealed class ByteValue : StackValue { public byte ByteValue2; public ByteValue() : base(12) { } }
internal sealed class UInt64Value : StackValue { public ulong UInt64Value2; public UInt64Value() : base(14) { } }
internal sealed class UInt16Variant : StackValue { public new ushort Value; public UInt16Variant() : base(16) { } }
internal sealed class Int16Value : StackValue { public short Int16Value2; public Int16Value() : base(26) { } }
internal sealed class BooleanVariant : StackValue { public new bool Value; public BooleanVariant() : base(15) { } }
internal sealed class CharValue : StackValue { public char CharValue2; public CharValue() : base(6) { } }
internal sealed class StringValue : StackValue { public string StringValue2; }
internal sealed class ArrayRef : StackValue { public Array ArrayValue; }
internal sealed class ArrayHolder : StackValue
{
	public new StackValue Q;
	public new StackValue Value { get => Q; set => Q = value; }
	public ArrayHolder() : base(2) { }
}
internal sealed class MethodValue : StackValue
{
	public MethodBase Method;
	public MethodValue() : base(21) { }
	public IntPtr GetFunctionPointer() => IntPtr.Zero;
}
internal sealed class ArrayValue : TypedValue
{
	public new Array ValueType;
	public int[] Payload;
	public override object Element { get => null; set { } }
	public override bool IsSameLocation(TypedValue other) => false;
}
internal sealed class FieldRef : FlagBase
{
	public RecordHeader Q;
	public string g;
	public bool w;
	public override byte Tag => 1;
}
internal sealed class NamedEntry : FlagBase
{
	public string Flags;
	public bool IsHidden, IsActive;
	public int Rank, Index;
	public RecordHeader[] Items;
	public override byte Tag => 2;
}
internal sealed class ByteArraySegmentStream : BaseStream, IDisposable
{
	public ByteArraySegmentStream(byte[] buffer) { }
	public override bool CanRead => false;
	public override bool CanSeek => false;
	public override bool CanWrite => false;
	public override void Flush() { }
	public override long Length => 0;
	public override long Position { get => 0; set { } }
	public override void Write(byte[] buffer, int offset, int count) { }
	public override int Read(byte[] buffer, int offset, int count) => 0;
	public override long Seek(long offset, int origin) => 0;
	public override void SetLength(long length) { }
	public void Dispose() { }
}
internal sealed class KeyDerivation
{
	public KeyDerivation(byte[] data, byte[] metaData, int iterations) { }
	public byte[] GetBytes(int count) => new byte[count];
}
internal sealed class IndexComparer<T> : IComparer<KeyValuePair<int, T>>
{
	private readonly Comparison<T> comparison;
	public IndexComparer(Comparison<T> comparison) { this.comparison = comparison; }
	public int Compare(KeyValuePair<int, T> x, KeyValuePair<int, T> y)
	{
		int result = comparison(x.Value, y.Value);
		return result != 0 ? result : x.Key.CompareTo(y.Key);
	}
}
internal static class KeyStore
{
	public static byte[] CEKjuTGyxpPAFj(string key) => null;
	public static void nFtYqqbQex38TpwqPc(string key) { }
}
internal static class KeyedPermutation
{
	public static void qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(byte[] buffer, int offset, int roundKey) { }
	public static void B6Yv0OmNYYowAyiEY5f(byte[] buffer, int offset, int roundKey) { }
}
internal static class hv { public static void lN0X6PmSVYjUWsg7qerE7Ciwf(ref char value) { } }
internal static class fh { public static void iNZ932h8OLkScjXLKEr0CPF(byte[] buffer, int offset, int count, byte[] metaData) { } }
internal static class SingleConverterFlag { public static bool Q; }
internal static class DoubleConverterFlag { public static bool Q; }
internal sealed partial class MethodInterpreter
{
	internal sealed class ControlBlock
	{
		public readonly uint ReturnOffset;
		public readonly object ExceptionObject;
		public ControlBlock(uint offset) { ReturnOffset = offset; }
		public ControlBlock(uint offset, object exceptionObject) : this(offset) { ExceptionObject = exceptionObject; }
	}
}
