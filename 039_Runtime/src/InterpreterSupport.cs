using System;
using System.IO;

// Stand-ins for the types only the licence checker's hidden bytecode interpreter names:
// the members its files call, returning defaults; they run and decode nothing.
internal abstract class StackValue
{
	public Type w;
	public int g;
	public object Token;
	protected StackValue() { }
	protected StackValue(int kind) { g = kind; }
	public int Kind => g;
	public virtual object BoxedValue { get; set; }
	public object RawValue => BoxedValue;
	public object Value { get => BoxedValue; set => BoxedValue = value; }
	public object Q => BoxedValue;
	public Type DeclaredType { get => w; set => w = value; }
	public static StackValue Create(object value, Type type) => null;
	public static StackValue FromObject(object value, Type type) => Create(value, type);
	public static StackValue qxU8VzfHwWyhDdFfWUuWdk2Q(object value, Type type) => Create(value, type);
	public StackValue CopyFrom(StackValue source) => AssignFrom(source);
	public virtual StackValue AssignFrom(StackValue source) => this;
	public virtual StackValue Clone() => this;
	public virtual StackValue ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(StackValue source) => this;
	public virtual StackValue ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6AColBbljuUqr7sTOFx9F() => this;
}
internal abstract class ManagedReference : StackValue { }
internal abstract class FlagBase { public abstract byte Tag { get; } }
internal abstract class BaseStream
{
	public abstract bool CanRead { get; }
	public abstract bool CanSeek { get; }
	public abstract bool CanWrite { get; }
	public abstract void Flush();
	public abstract long Length { get; }
	public abstract long Position { get; set; }
	public abstract void Write(byte[] buffer, int offset, int count);
	public abstract int Read(byte[] buffer, int offset, int count);
	public abstract long Seek(long offset, int origin);
	public abstract void SetLength(long length);
	public virtual long I => 0;
	public virtual long S => 0;
	public virtual void SetMarker(int offset, int origin) { }
	public virtual void r7wjlejz27tfcq5vhnelk74kdjrhj2tjV6ACAL5G9hEcKRaz9S2sdEwMz14(int offset, int origin) { }
}
internal abstract class CryptoTransformBase : IDisposable
{
	public abstract void Dispose();
	public abstract bool IsReusable { get; }
	public abstract int BlockSize { get; }
	public abstract int ProcessBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
	public abstract byte[] FinishBlock(byte[] inputBuffer, int inputOffset, int inputCount);
}
internal interface ICipherTransform
{
	void Reset();
	int GetBlockSize();
	int EncryptBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
	byte[] sc2cu92ktgsb58jdwhrzcauqjmcc9c2rV6ACkgutL17Ka0ViBVegoeEwzj1APP(byte[] inputBuffer, int inputOffset, int inputCount);
}
internal interface IMeasuredSource
{
	int Count { get; }
	int Capacity { get; }
	int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, System.Security.Cryptography.RandomNumberGenerator randomNumberGenerator);
}
internal interface IResourceReader { }
internal sealed class LinkedEntry { }
internal struct ScreenRect { public int Left, Top, Right, Bottom; }
internal sealed class fn { }
internal sealed class CipherState { }
internal sealed class SymmetricEngine
{
	public int Q, g;
	public void hBXIN4XVIa0ULjHclJt8tVNiW0(bool useEncryption, fn cipherMode) { }
	public CipherState BhiB1mwksstaHnLiXSQ4NSd(byte[] input, int offset, int count) => null;
	public CipherState lFHM8NyvyuxL94nky4NkmK9r(CipherState state) => state;
	public int TbJAKFO4oHjxuQzePk(CipherState state, byte[] output, int offset) => 0;
}
internal sealed class ExceptionFlag { public bool IsLocked; }
internal sealed class CallFrame : IDisposable
{
	public ValueReader g;
	public BaseStream w;
	public long S;
	public (int Id, int Size) Region;
	public ValueReader Reader => g;
	public long Offset => S;
	public void Dispose() { }
}
internal sealed class FrameHeader : FlagBase
{
	public RecordHeader Parent, Fallback;
	public RecordHeader[] Children, Extras;
	public byte Flags;
	public string Label;
	public bool IsEncrypted, IsCompressed;
	public override byte Tag => 0;
}
internal sealed class MethodHeader
{
	public ArgumentDescriptor[] Arguments;
	public ArgumentInfo[] Locals;
	public int EntryToken, DeclaringTypeToken;
	public byte Options;
	public object HeaderValue;
	public int ReturnTypeToken;
	public bool e;
	public int S => DeclaringTypeToken;
	public bool IsStatic;
	public string Name;
	public int I => ReturnTypeToken;
	public ArgumentDescriptor[] g => Arguments;
	public ArgumentDescriptor[] Parameters => Arguments;
}
internal sealed class ArgumentDescriptor { public int TypeToken; public bool IsByRef; public bool g => IsByRef; public int Q => TypeToken; }
internal sealed class ArgumentInfo { public object Q; public int TypeToken; }
internal sealed class CacheKey
{
	public readonly System.Reflection.MethodBase Method;
	public readonly bool IsConstruction;
	public CacheKey(System.Reflection.MethodBase method, bool isConstruction) { Method = method; IsConstruction = isConstruction; }
}
internal delegate object CacheEntry(object target, object[] args);
internal sealed class FieldReference : ManagedReference
{
	public readonly System.Reflection.FieldInfo Field;
	public FieldReference(System.Reflection.FieldInfo field, object target, ManagedReference reference) { Field = field; }
}
internal sealed class ValueReader : IDisposable
{
	public ValueReader(Stream stream) { }
	public ValueReader(BaseStream stream) { }
	public BaseStream Q => null;
	public BaseStream Stream => Q;
	public byte UwMdsG2YLrZpjrjejzKMYeZnHQjy() => 0;
	public string Q9bFBIWaMrxRho38tGWL1yCIDHx() => null;
	public bool QDzLfgX0ro2tPn4() => false;
	public int GzIhTUXsnq1nVlxoUQo505o() => 0;
	public int px() => 0;
	public int zg7IT321By0PKMq8() => 0;
	public bool ReadBoolean() => false;
	public byte ReadByte() => 0;
	public sbyte ReadSByte() => 0;
	public ushort ReadUInt16() => 0;
	public int ReadInt32() => 0;
	public uint ReadUInt32() => 0;
	public long ReadInt64() => 0;
	public float ReadSingle() => 0;
	public double ReadDouble() => 0;
	public object ReadHeaderValue() => null;
	public void Dispose() { }
}
internal sealed class Context { public bool Q; }
internal sealed class TransformProvider
{
	public CryptoTransformBase EZtKU6aNJfAYHrVbYXB() => null;
	public void Dispose() { }
}
internal sealed class LicenseStore
{
	public int phF9QCzCstW08() => 0;
	public void NqeCtuGLKELjflbAV00LFSt0xV7d2c(int status) { }
}
internal sealed class LicenseRepository { }
internal static class StreamDecryptor { public static Stream UUqOHGwdobVM1ycYYlKu(Stream stream, byte[] key, string name) => null; }
[AttributeUsage(AttributeTargets.Class)] internal sealed class ModuleInfoAttribute : Attribute { }
