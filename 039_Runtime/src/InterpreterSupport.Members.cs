using System;
using System.IO;

// The missing halves of the licence checker's hidden bytecode interpreter classes:
// the fields, constructors and members its files use, holding defaults; they run and decode nothing.
internal sealed partial class ArrayElement { private Array array; private long index; }
internal sealed partial class EnumBox
{
	private enum NoEnum { }
	private static readonly NoEnum? DefaultEnum = default(NoEnum);
	private Enum enumValue;
	public EnumBox() : base(19) { }
}
internal sealed partial class Int64Box { private long int64Value; public Int64Box() : base(13) { } }
internal sealed partial class IntPair { private int flags, secondValue; }
internal sealed partial class NativeIntBox { private IntPtr nativeValue; }
internal sealed partial class NativeUIntBox { private UIntPtr nativeValue; public NativeUIntBox() : base(20) { } }
internal sealed partial class ObjectBox { private object payload; public ObjectBox() : base(7) { } }
internal sealed partial class SByteBox { private sbyte sbyteValue; public SByteBox() : base(17) { } }
internal sealed partial class SingleBox { private float singleValue; public SingleBox() : base(22) { } }
internal sealed partial class StringHolder { private string text; }
internal sealed partial class StructBox { private object payload; }
internal sealed partial class XorStream { private Stream innerStream; private int key; }
internal sealed partial class MethodInterpreter
{
	internal sealed class OpcodeEntry { public Action<MethodInterpreter, StackValue> g; public byte Q; }
	private static class TypeHelper
	{
		public static Type Q, SpecialType, K;
		public static bool I8tAFWFY5DJpGzO2UkJSL3AgFp(Type type) => false;
		public static Type ZAQEUdwf6VjejXLfNDLulEgjPjyE7u(Type type) => type;
		public static Type Unwrap(Type type) => type;
		public static Type GetInnermostElementType(Type type) => type;
		public static bool IsSpecialType(Type type) => false;
	}
	private static class GenericMatcher { public static bool TryMatch(Type type, Type expected, out int position) { position = 0; return false; } }
	private static class RewriteFlags { public static bool Enabled; }
	private static class EmptyArrays<T> { public static readonly T[] Q = new T[0]; }
	private static readonly Type VoidType = typeof(void), AssemblyType = typeof(System.Reflection.Assembly), MethodBaseType = typeof(System.Reflection.MethodBase), IntPtrType = typeof(IntPtr), ObjectArrayType = typeof(object[]);
	private static System.Text.Encoding ByteEncoding;
	private static readonly object SyncRoot = new object();
	private static readonly System.Collections.Generic.Dictionary<System.Reflection.MethodBase, int> InvocationCounts = new System.Collections.Generic.Dictionary<System.Reflection.MethodBase, int>();
	private static readonly System.Collections.Generic.Dictionary<CacheKey, CacheEntry> CompiledDelegates = new System.Collections.Generic.Dictionary<CacheKey, CacheEntry>();
	private static readonly System.Collections.Generic.Dictionary<System.Reflection.MethodBase, object> InProgressCompilations = new System.Collections.Generic.Dictionary<System.Reflection.MethodBase, object>();
	private readonly System.Collections.Generic.Dictionary<int, object> FieldCache = new System.Collections.Generic.Dictionary<int, object>();
	private readonly System.Collections.Generic.Stack<StackValue> ValueStack = new System.Collections.Generic.Stack<StackValue>();
	private readonly System.Collections.Generic.Stack<ControlBlock> ControlStack = new System.Collections.Generic.Stack<ControlBlock>();
	private System.Collections.Generic.Stack<CallFrame> ExceptionStack;
	private System.Collections.Generic.Dictionary<int, OpcodeEntry> DelegateCache;
	private readonly Context Context;
	private System.Reflection.Module Module;
	private MethodHeader Context2;
	private ValueReader BodyReaderInstance, ContentStream;
	private Stream SourceStream;
	private byte[] ILBytes;
	private object[] ArgumentValues;
	private StackValue[] ArgumentStackValues, ConstantPool;
	private Type[] MethodTypeArguments, TypeArguments;
	private Counters[] ExceptionClauses;
	private StackValue CachedValue, CurrentFrame;
	private Type CurrentType;
	private object InstanceTarget;
	private bool HasInstance, IsAborted;
	private uint ByteOffset, BodyLength, ArgumentCount;
	private uint? PendingBranchTarget;
	private long BaseOffset;
	public MethodInterpreter(Context context) { Context = context; }
	public object RunMethod(Stream stream, string name, object[] args) => null;
	public object ixwqYE2FAAvE(Stream stream, string name, object[] args) => null;
	private object Invoke2(Stream stream, string name, object[] args, Type[] methodTypeArguments, Type[] typeArguments, object[] argumentValues) => null;
	private static System.Collections.Generic.Dictionary<int, OpcodeEntry> BuildHandlerMap(Context context) => null;
	private static CacheEntry LookupSignatureEntry(CacheKey key) => null;
	private void NoOp() { }
	private void RunClassConstructor() { }
	private void ResetExecution() { }
	private void LoadBody(Stream stream, long offset, string name) { }
	private void InvokeMethod(System.Reflection.MethodBase method, bool isVirtualCall) { }
	private void StoreArrayElement(Type elementType, object value, long index, Array array) { }
	private void ThrowAccessViolation(MethodHeader header) { }
	private void ExecutePop() { }
	private void ExecuteBoxType(Type type) { }
	private void ExecuteConvertToUInt64(bool checkOverflow) { }
	private void PushIndex(byte index) { }
	private long PopInt64() => 0;
	private StackValue LoadOperand(ManagedReference reference) => null;
	private void StoreToTarget(ManagedReference reference, StackValue value) { }
	private System.Reflection.FieldInfo ResolveFieldCached(int token) => null;
	// The interpreter's string operand stays hidden: the token's id as invariant text, nothing decoded.
	private string ResolveStringToken(int token) => token.ToString(System.Globalization.CultureInfo.InvariantCulture);
	private Type ResolveTypeReference(int token, RecordHeader header, ref bool cacheable, bool checkAccess) => null;
	private static string DescribeMember(MethodHeader header) => null;
	private static bool IsTransparentProxy(object target) => false;
	private static void EmitBoxIfValueType(System.Reflection.Emit.ILGenerator il, Type type) { }
	private static void EmitUnboxOrCast(System.Reflection.Emit.ILGenerator il, Type type) { }
	private static bool LessThanValue(StackValue left, StackValue right) => false;
	private StackValue AddValue(StackValue left, StackValue right, bool first, bool second) => null;
	private StackValue ComputeBitwiseAnd(StackValue left, StackValue right) => null;
	private StackValue ComputeBitwiseXor(StackValue left, StackValue right) => null;
	private StackValue ComputeMultiply(StackValue left, StackValue right, bool checkOverflow, bool unsigned) => null;
	private StackValue RemainderValue(StackValue left, StackValue right, bool unsigned) => null;
	private StackValue ShiftLeftValue(StackValue left, StackValue right) => null;
	private StackValue NegateValue2(StackValue value) => null;
}
