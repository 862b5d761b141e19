using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Threading;

internal sealed partial class MethodInterpreter
{
	private FlagBase ReadSignature(ValueReader reader)
	{
		switch (reader.UwMdsG2YLrZpjrjejzKMYeZnHQjy())
		{
		case 2:
		{
			NamedEntry entry = new NamedEntry
			{
				Flags = reader.Q9bFBIWaMrxRho38tGWL1yCIDHx(),
				IsHidden = reader.QDzLfgX0ro2tPn4(),
				IsActive = reader.QDzLfgX0ro2tPn4(),
				Rank = reader.GzIhTUXsnq1nVlxoUQo505o(),
				Index = reader.GzIhTUXsnq1nVlxoUQo505o()
			};
			int itemCount = reader.px();
			RecordHeader[] items = new RecordHeader[itemCount];
			for (int i = 0; i < itemCount; i++)
			{
				items[i] = new RecordHeader
				{
					Tag = 1,
					Length = reader.GzIhTUXsnq1nVlxoUQo505o()
				};
			}
			entry.Items = items;
			return entry;
		}
		case 1:
			return new FieldRef
			{
				Q = new RecordHeader
				{
					Tag = 1,
					Length = reader.GzIhTUXsnq1nVlxoUQo505o()
				},
				g = reader.Q9bFBIWaMrxRho38tGWL1yCIDHx(),
				w = reader.QDzLfgX0ro2tPn4()
			};
		case 3:
			return new IntPair
			{
				Flags = reader.GzIhTUXsnq1nVlxoUQo505o(),
				SecondValue = reader.GzIhTUXsnq1nVlxoUQo505o()
			};
		case 0:
		{
			FrameHeader frame = new FrameHeader();
			frame.Parent = new RecordHeader
			{
				Tag = 1,
				Length = reader.GzIhTUXsnq1nVlxoUQo505o()
			};
			frame.Flags = reader.UwMdsG2YLrZpjrjejzKMYeZnHQjy();
			frame.Label = reader.Q9bFBIWaMrxRho38tGWL1yCIDHx();
			frame.Fallback = new RecordHeader
			{
				Tag = 1,
				Length = reader.GzIhTUXsnq1nVlxoUQo505o()
			};
			int childCount = reader.px();
			RecordHeader[] children = new RecordHeader[childCount];
			for (int j = 0; j < childCount; j++)
			{
				children[j] = new RecordHeader
				{
					Tag = 1,
					Length = reader.GzIhTUXsnq1nVlxoUQo505o()
				};
			}
			frame.Children = children;
			int extraCount = reader.px();
			RecordHeader[] extras = new RecordHeader[extraCount];
			for (int k = 0; k < extraCount; k++)
			{
				extras[k] = new RecordHeader
				{
					Tag = 1,
					Length = reader.GzIhTUXsnq1nVlxoUQo505o()
				};
			}
			frame.Extras = extras;
			return frame;
		}
		case 4:
			return new StringHolder
			{
				Flags = reader.Q9bFBIWaMrxRho38tGWL1yCIDHx()
			};
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	private static void LoadUInt16Constant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(ushort));
	}

	private static void LoadByteConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(8);
	}

	private static void LoadTypeToken2(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		Type type = interpreter.ResolveType(token, true);
		StackValue value = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(interpreter.PopValue().Q, type);
		value.w = type;
		interpreter.PushValue(value);
	}

	private static void LoadFalseConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ApplyComparison(false, false);
	}

	private static Exception CreateAccessDenied(string caller, string target)
	{
		return new MethodAccessException(BuildErrorMessage("Attempt by method '" + caller + "()'", " to access method '" + target + "()'"));
	}

	private static void LoadSByteConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushComparison(false, false);
	}

	private static void NoOperation(MethodInterpreter interpreter, StackValue operand)
	{
	}

	private static void BranchIfTrue2(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadLocalVariable(((ByteValue)operand).ByteValue2);
	}

	private void DispatchOpcode()
	{
		BodyLength = ByteOffset;
		int key = ContentStream.GzIhTUXsnq1nVlxoUQo505o();
		ByteOffset += 4u;
		DelegateCache.TryGetValue(key, out var entry);
		entry.g(this, ReadOperand(ContentStream, entry.Q));
	}

	private static void LoadInt32Constant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushLocal(0);
	}

	private static void ConvertToInt32(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		int kind = value.g;
		int result;
		switch (kind)
		{
		case 0:
			result = ((IntPtr.Size == 4) ? checked((int)(uint)(int)(IntPtr)((NativeIntBox)value).NativeValue) : checked((int)(ulong)(long)(IntPtr)((NativeIntBox)value).NativeValue));
			break;
		case 1:
			result = checked((int)(uint)((Int32Variant)value).Value);
			break;
		case 8:
			result = checked((int)((DoubleValue)value).DoubleValue2);
			break;
		case 13:
			result = checked((int)(ulong)((Int64Box)value).Int64Value);
			break;
		case 19:
			result = checked((int)Convert.ToUInt64(((EnumBox)value).EnumValue));
			break;
		default:
			throw new InvalidOperationException();
		}
		interpreter.PushValue(new Int32Variant(result));
	}

	private static void LoadSingleConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(float));
	}

	private static void ThrowNotSupported2(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException("Method calls with variable number of arguments are not supported.");
	}

	private static void ThrowNotSupportedOperation(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException("Indirect method invocation is not supported.");
	}

	private static void LoadTrueConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecuteConvertToUInt64(true);
	}

	private static void LoadDoubleConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(double));
	}

	private static void ConvertToSByte(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		int kind = value.g;
		sbyte result;
		switch (kind)
		{
		case 0:
			result = ((IntPtr.Size == 4) ? checked((sbyte)(uint)(int)(IntPtr)((NativeIntBox)value).NativeValue) : checked((sbyte)(ulong)(long)(IntPtr)((NativeIntBox)value).NativeValue));
			break;
		case 1:
			result = checked((sbyte)(uint)((Int32Variant)value).Value);
			break;
		case 8:
			result = checked((sbyte)((DoubleValue)value).DoubleValue2);
			break;
		case 13:
			result = checked((sbyte)(ulong)((Int64Box)value).Int64Value);
			break;
		case 19:
			result = checked((sbyte)Convert.ToUInt64(((EnumBox)value).EnumValue));
			break;
		default:
			throw new InvalidOperationException();
		}
		interpreter.PushValue(new Int32Variant(result));
	}

	private void DuplicateTopValue(bool unsigned)
	{
		StackValue right = PopValue();
		StackValue left = PopValue();
		PushValue(ShiftValues(left, right, unsigned));
	}

	private static void ConvertToUIntPtr(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		int kind = value.g;
		UIntPtr result;
		switch (kind)
		{
		case 1:
			result = new UIntPtr((uint)((Int32Variant)value).Value);
			break;
		case 8:
			result = new UIntPtr((ulong)((DoubleValue)value).DoubleValue2);
			break;
		case 13:
			result = new UIntPtr((ulong)((Int64Box)value).Int64Value);
			break;
		case 19:
			result = new UIntPtr(Convert.ToUInt64(((EnumBox)value).EnumValue));
			break;
		default:
			throw new InvalidOperationException();
		}
		interpreter.PushValue(new NativeUIntBox { NativeValue = result });
	}

	private static void LoadDoubleZero(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecuteBoxType(typeof(double));
	}

	public static object CreateDefaultValue(Type type)
	{
		if (type.IsValueType)
		{
			return Activator.CreateInstance(type);
		}
		return null;
	}

	private static void StoreCurrentType(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		interpreter.CurrentType = interpreter.ResolveType(token, true);
	}

	private static void StoreStaticField(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		System.Reflection.FieldInfo field = interpreter.ResolveFieldCached(token);
		StackValue value = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(interpreter.PopValue().Q, field.FieldType);
		field.SetValue(null, value.Q);
	}

	private void PushTypeAddress(Type type)
	{
		ManagedReference reference = (ManagedReference)(object)PopValue();
		PushValue(StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(LoadOperand(reference).Q, type));
	}

	private static StackValue ComputeRemainder(StackValue left, StackValue right, bool unsigned)
	{
		if (!unsigned)
		{
			return new Int64Box(((Int64Box)left).Int64Value % ((Int64Box)right).Int64Value);
		}
		return new Int64Box((long)((ulong)((Int64Box)left).Int64Value % (ulong)((Int64Box)right).Int64Value));
	}

	private static void LoadInt8Constant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(6);
	}

	private static void StoreIndirectValue(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		if (IsGreaterUnsigned(interpreter.PopValue(), right))
		{
			uint target = ((UInt32Value)operand).UInt32Value2;
			interpreter.SetBranchTarget(target);
		}
	}

	private bool MatchGenericSignature(System.Reflection.MethodInfo method, FrameHeader header, Type[] genericArguments, out int score)
	{
		score = 0;
		if (!method.IsGenericMethodDefinition)
		{
			return false;
		}
		System.Reflection.ParameterInfo[] parameters = method.GetParameters();
		if (parameters.Length != header.Children.Length)
		{
			return false;
		}
		if (method.GetGenericArguments().Length != header.Extras.Length)
		{
			return false;
		}
		for (int i = -1; i < parameters.Length; i++)
		{
			Type type = ((i != -1) ? parameters[i].ParameterType : method.ReturnType);
			if (genericArguments != null && type.IsGenericParameter && type.DeclaringMethod != null)
			{
				type = genericArguments[type.GenericParameterPosition] ?? type;
			}
			RecordHeader expected = ((i != -1) ? header.Children[i] : header.Fallback);
			if (expected == null)
			{
				continue;
			}
			if (!TryMatchGenericArgument(type, expected, out var argumentScore))
			{
				return false;
			}
			if (i >= 0)
			{
				score = score + argumentScore;
			}
		}
		return true;
	}

	private RecordHeader ResolveMethodBody(int token)
	{
		if (BodyReaderInstance == null)
		{
			throw new InvalidOperationException();
		}
		BaseStream stream = BodyReaderInstance.Q;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(stream, ref lockTaken);
			BodyReaderInstance.Q.r7wjlejz27tfcq5vhnelk74kdjrhj2tjV6ACAL5G9hEcKRaz9S2sdEwMz14(token, 0);
			RecordHeader header = new RecordHeader();
			header.Tag = BodyReaderInstance.UwMdsG2YLrZpjrjejzKMYeZnHQjy();
			if (header.Tag == 0)
			{
				header.Length = BodyReaderInstance.GzIhTUXsnq1nVlxoUQo505o();
			}
			else
			{
				header.Owner = ReadSignature(BodyReaderInstance);
			}
			return header;
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(stream);
			}
		}
	}

	private static void StoreIndirectValueChecked(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		if (!LessThanValue(interpreter.PopValue(), right))
		{
			uint target = ((UInt32Value)operand).UInt32Value2;
			interpreter.SetBranchTarget(target);
		}
	}

	[Conditional("DEBUG")]
	private void LogDebugValue(object value)
	{
	}

	private static void ReturnFromMethod(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecutePop();
	}

	private static void ThrowNotSupportedCall(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException("Unaligned memory operations are not supported.");
	}

	private static void ConvertToUInt32(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		int kind = value.g;
		uint result;
		switch (kind)
		{
		case 0:
			result = ((IntPtr.Size == 4) ? ((uint)(int)(IntPtr)((NativeIntBox)value).NativeValue) : checked((uint)(ulong)(long)(IntPtr)((NativeIntBox)value).NativeValue));
			break;
		case 1:
			result = (uint)((Int32Variant)value).Value;
			break;
		case 8:
			result = checked((uint)((DoubleValue)value).DoubleValue2);
			break;
		case 13:
			result = checked((uint)(ulong)((Int64Box)value).Int64Value);
			break;
		case 19:
			result = checked((uint)Convert.ToUInt64(((EnumBox)value).EnumValue));
			break;
		default:
			throw new InvalidOperationException();
		}
		interpreter.PushValue(new Int32Variant((int)result));
	}

	private void LoadArrayElement(Type type)
	{
		long index = PopInt64();
		Array array = (Array)PopValue().Q;
		PushValue(StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(array.GetValue(index), type));
	}

	private static void LoadFieldAddress(MethodInterpreter interpreter, StackValue operand)
	{
		uint target = ((UInt32Value)operand).UInt32Value2;
		interpreter.ResolveHandlers(null, target);
	}

	private void ConvertToInt16(bool checkOverflow)
	{
		StackValue value = PopValue();
		int kind = value.g;
		short result;
		switch (kind)
		{
		case 0:
			result = ((IntPtr.Size == 4) ? ((!checkOverflow) ? ((short)(int)(IntPtr)((NativeIntBox)value).NativeValue) : checked((short)(int)(IntPtr)((NativeIntBox)value).NativeValue)) : ((!checkOverflow) ? ((short)(long)(IntPtr)((NativeIntBox)value).NativeValue) : checked((short)(long)(IntPtr)((NativeIntBox)value).NativeValue)));
			break;
		case 1:
			result = ((!checkOverflow) ? ((short)((Int32Variant)value).Value) : checked((short)((Int32Variant)value).Value));
			break;
		case 8:
			result = ((!checkOverflow) ? ((short)((DoubleValue)value).DoubleValue2) : checked((short)((DoubleValue)value).DoubleValue2));
			break;
		case 13:
			result = ((!checkOverflow) ? ((short)((Int64Box)value).Int64Value) : checked((short)((Int64Box)value).Int64Value));
			break;
		case 19:
			result = ((!checkOverflow) ? ((short)Convert.ToUInt64(((EnumBox)value).EnumValue)) : checked((short)Convert.ToUInt64(((EnumBox)value).EnumValue)));
			break;
		default:
			throw new InvalidOperationException();
		}
		PushValue(new Int32Variant { Value = result });
	}

	private static void ReturnVoid(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecutePop();
	}

	private StackValue PopValue()
	{
		StackValue value = CachedValue;
		if (value != null)
		{
			CachedValue = CurrentFrame;
			CurrentFrame = null;
			return value;
		}
		return ValueStack.Pop();
	}

	private void ConvertToIntPtr(bool checkOverflow)
	{
		StackValue value = PopValue();
		bool is32Bit = IntPtr.Size == 4;
		int kind = value.g;
		IntPtr result;
		switch (kind)
		{
		case 13:
		{
			long longValue = ((Int64Box)value).Int64Value;
			result = (is32Bit ? ((!checkOverflow) ? new IntPtr((int)longValue) : new IntPtr(checked((int)(ulong)longValue))) : ((!checkOverflow) ? new IntPtr(longValue) : new IntPtr(checked((long)(ulong)longValue))));
			break;
		}
		case 1:
		{
			int intValue = ((Int32Variant)value).Value;
			result = (is32Bit ? ((!checkOverflow) ? new IntPtr(intValue) : new IntPtr(checked((int)(uint)intValue))) : ((!checkOverflow) ? new IntPtr((uint)intValue) : new IntPtr((long)checked((uint)intValue))));
			break;
		}
		case 8:
		{
			double doubleValue = ((DoubleValue)value).DoubleValue2;
			result = (is32Bit ? ((!checkOverflow) ? new IntPtr((int)(ulong)doubleValue) : new IntPtr(checked((int)(ulong)doubleValue))) : ((!checkOverflow) ? new IntPtr((long)doubleValue) : new IntPtr(checked((long)(ulong)doubleValue))));
			break;
		}
		case 19:
			result = new IntPtr(Convert.ToInt64(((EnumBox)value).EnumValue));
			break;
		default:
			throw new InvalidOperationException();
		}
		PushValue(new NativeIntBox { NativeValue = result });
	}

	private static void BranchIfFalseShort(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToByte(true);
	}

	private Stack<CallFrame> GetOrCreateFrames()
	{
		Stack<CallFrame> frames = ExceptionStack;
		if (frames == null)
		{
			Stack<CallFrame> newFrames = new Stack<CallFrame>();
			frames = newFrames;
			ExceptionStack = newFrames;
			frames.Push(new CallFrame
			{
				g = ContentStream,
				w = ContentStream.Q,
				S = BaseOffset
			});
		}
		return frames;
	}

	private static void ComputeBinaryOperation(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		StackValue left = interpreter.PopValue();
		interpreter.PushValue(interpreter.ComputeBitwiseXor(left, right));
	}

	private static void LoadLocalInt8(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadLocalVariable(3);
	}

	private static void LoadArgumentInt8(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushLocal(2);
	}

	private void ConvertToByte(bool checkOverflow)
	{
		StackValue value = PopValue();
		int kind = value.g;
		byte result;
		switch (kind)
		{
		case 0:
			result = ((IntPtr.Size != 4) ? (checkOverflow ? checked((byte)(ulong)(long)(IntPtr)((NativeIntBox)value).NativeValue) : ((byte)(long)(IntPtr)((NativeIntBox)value).NativeValue)) : (checkOverflow ? checked((byte)(int)(IntPtr)((NativeIntBox)value).NativeValue) : ((byte)(int)(IntPtr)((NativeIntBox)value).NativeValue)));
			break;
		case 1:
			result = (checkOverflow ? checked((byte)(uint)((Int32Variant)value).Value) : ((byte)((Int32Variant)value).Value));
			break;
		case 8:
			result = (checkOverflow ? checked((byte)((DoubleValue)value).DoubleValue2) : ((byte)((DoubleValue)value).DoubleValue2));
			break;
		case 13:
			result = (checkOverflow ? checked((byte)(ulong)((Int64Box)value).Int64Value) : ((byte)((Int64Box)value).Int64Value));
			break;
		case 19:
			result = (checkOverflow ? checked((byte)Convert.ToUInt64(((EnumBox)value).EnumValue)) : ((byte)Convert.ToUInt64(((EnumBox)value).EnumValue)));
			break;
		case 20:
			result = ((UIntPtr.Size != 4) ? (checkOverflow ? checked((byte)(ulong)(UIntPtr)((NativeUIntBox)value).NativeValue) : ((byte)(ulong)(UIntPtr)((NativeUIntBox)value).NativeValue)) : (checkOverflow ? checked((byte)(uint)(UIntPtr)((NativeUIntBox)value).NativeValue) : ((byte)(uint)(UIntPtr)((NativeUIntBox)value).NativeValue)));
			break;
		default:
			throw new InvalidOperationException();
		}
		PushValue(new Int32Variant { Value = result });
	}

	private Type ResolveType(int token, bool checkAccess)
	{
		Type type;
		lock (FieldCache)
		{
			bool cacheable = true;
			if (!FieldCache.TryGetValue(token, out var value))
			{
				RecordHeader header = ResolveMethodBody(token);
				type = ResolveTypeReference(token, header, ref cacheable, checkAccess);
				if (cacheable)
				{
					FieldCache.Add(token, type);
				}
			}
			else
			{
				type = (Type)value;
			}
		}
		if (checkAccess)
		{
			CheckSecurityAccess(type);
		}
		return type;
	}

	private StackValue NegateValue(StackValue value)
	{
		switch (value.g)
		{
		case 1:
			return new Int32Variant(-((Int32Variant)value).Value);
		case 13:
			return new Int64Box(-((Int64Box)value).Int64Value);
		case 8:
			return new DoubleValue
			{
				DoubleValue2 = -((DoubleValue)value).DoubleValue2
			};
		case 19:
		{
			Type underlyingType = Enum.GetUnderlyingType(value.Q.GetType());
			if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
			{
				return NegateValue(new Int64Box(Convert.ToInt64(value.Q)));
			}
			return NegateValue(new Int32Variant(Convert.ToInt32(value.Q)));
		}
		default:
			throw new InvalidOperationException();
		}
	}

	private static void LoadTrueShort(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushCompareWithFlag(true);
	}

	private StackValue DivideValues(StackValue left, StackValue right, bool unsigned)
	{
		switch (left.g)
		{
		case 1:
			switch (right.g)
			{
			case 1:
				if (!unsigned)
				{
					return new Int32Variant(((Int32Variant)left).Value / ((Int32Variant)right).Value);
				}
				return new Int32Variant((int)((uint)((Int32Variant)left).Value / (uint)((Int32Variant)right).Value));
			case 13:
				return DivideValues2(new Int64Box(((Int32Variant)left).Value), right, unsigned);
			case 19:
			{
				Type underlyingType = Enum.GetUnderlyingType(right.Q.GetType());
				if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
				{
					return DivideValues2(new Int64Box(((Int32Variant)left).Value), new Int64Box(Convert.ToInt64(right.Q)), unsigned);
				}
				return DivideValues(left, new Int32Variant(Convert.ToInt32(right.Q)), unsigned);
			}
			}
			break;
		case 13:
			if (right.g == 13)
			{
				return DivideValues2(left, right, unsigned);
			}
			if (right.g == 1)
			{
				return DivideValues2(left, new Int64Box(((Int32Variant)right).Value), unsigned);
			}
			if (right.g == 19)
			{
				Type underlyingType2 = Enum.GetUnderlyingType(right.Q.GetType());
				if (underlyingType2 == typeof(long) || underlyingType2 == typeof(ulong))
				{
					return DivideValues2(left, new Int64Box(Convert.ToInt64(right.Q)), unsigned);
				}
				return DivideValues2(left, new Int32Variant(Convert.ToInt32(right.Q)), unsigned);
			}
			break;
		case 8:
			if (right.g == 8)
			{
				return new DoubleValue
				{
					DoubleValue2 = (((DoubleValue)left).DoubleValue2 / ((DoubleValue)right).DoubleValue2)
				};
			}
			break;
		case 19:
		{
			Type underlyingType3 = Enum.GetUnderlyingType(left.Q.GetType());
			if (underlyingType3 == typeof(long) || underlyingType3 == typeof(ulong))
			{
				return DivideValues(new Int64Box(Convert.ToInt64(left.Q)), right, unsigned);
			}
			return DivideValues(new Int32Variant(Convert.ToInt32(left.Q)), right, unsigned);
		}
		}
		throw new InvalidOperationException();
	}

	private void CheckSecurityAccess(System.Reflection.MemberInfo info)
	{
		if (!(!AlwaysFalse() || Context2.e))
		{
			bool flag = false;
			bool stop = false;
			Assembly assembly = typeof(SecurityCriticalAttribute).Assembly;
			for (System.Reflection.MemberInfo memberInfo = info; memberInfo != null && !stop; memberInfo = memberInfo.DeclaringType)
			{
				foreach (object attribute in memberInfo.GetCustomAttributes(inherit: false))
				{
					Type type = attribute.GetType();
					if (type.Assembly != assembly)
					{
						continue;
					}
					string fullName = type.FullName;
					if ("SecurityCriticalHandlerAttribute".Equals(fullName, StringComparison.Ordinal))
					{
						flag = true;
						stop = true;
						break;
					}
					if ("SecurityCriticalAttribute".Equals(fullName, StringComparison.Ordinal))
					{
						stop = true;
						break;
					}
				}
			}
			if (!flag)
			{
				return;
			}
			if (info is MethodBase method)
			{
				string target = FormatMethodSignature(method);
				throw CreateAccessDenied(DescribeMember(Context2), target);
			}
			if (info is System.Reflection.FieldInfo fieldInfo)
			{
				string target2 = info.DeclaringType.FullName + "::" + fieldInfo.Name;
				throw CreateFieldAccessException(DescribeMember(Context2), target2);
			}
			if (info is Type type2)
			{
				string fullName2 = type2.FullName;
				throw CreateTypeLoadException(DescribeMember(Context2), fullName2);
			}
			throw new SecurityException("Attempt to access security critical code failed.");
		}
	}

	private static void BranchIfEqual(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecuteConvertToUInt64(false);
	}

	private static void MemoryBarrier(MethodInterpreter interpreter, StackValue operand)
	{
		Thread.MemoryBarrier();
	}

	private static void LoadVolatileFlag(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ReadInt32(false);
	}

	private bool IsVirtualCallable(System.Reflection.MethodBase method)
	{
		if (!method.IsVirtual)
		{
			return false;
		}
		if (!ResolveType(Context2.S, true).IsSubclassOf(method.DeclaringType))
		{
			return false;
		}
		return true;
	}

	private static void LoadArgumentZero(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.StoreLocal(0);
	}
}
