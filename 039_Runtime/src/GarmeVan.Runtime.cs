using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

internal sealed partial class MethodInterpreter
{
	private void ConvertTopToUInt32(bool checkOverflow)
	{
		StackValue value = PopValue();
		uint result;
		switch (value.Kind)
		{
		case 0:
		{
			IntPtr native = ((NativeIntBox)value).NativeValue;
			if (IntPtr.Size == 4)
			{
				result = checkOverflow ? checked((uint)(int)native) : (uint)(int)native;
			}
			else
			{
				result = checkOverflow ? checked((uint)(ulong)(long)native) : (uint)(long)native;
			}
			break;
		}
		case 1:
			result = checkOverflow ? checked((uint)((Int32Variant)value).Value) : (uint)((Int32Variant)value).Value;
			break;
		case 8:
			result = checkOverflow ? checked((uint)((DoubleValue)value).DoubleValue2) : (uint)((DoubleValue)value).DoubleValue2;
			break;
		case 13:
			result = checkOverflow ? checked((uint)((Int64Box)value).Int64Value) : (uint)((Int64Box)value).Int64Value;
			break;
		case 19:
			result = checkOverflow ? checked((uint)Convert.ToUInt64(((EnumBox)value).EnumValue)) : (uint)Convert.ToUInt64(((EnumBox)value).EnumValue);
			break;
		case 20:
		{
			UIntPtr native = ((NativeUIntBox)value).NativeValue;
			if (UIntPtr.Size == 4)
			{
				result = (uint)native;
			}
			else
			{
				result = checkOverflow ? checked((uint)(ulong)native) : (uint)(ulong)native;
			}
			break;
		}
		default:
			throw new InvalidOperationException();
		}
		PushValue(new Int32Variant((int)result));
	}

	private void PushValue(StackValue value)
	{
		if (value == null)
		{
			throw new ArgumentNullException(StringTable.Get(-1276475213));
		}
		StackValue normalized;
		if (value.DeclaredType != null)
		{
			normalized = value;
		}
		else
		{
			switch (value.Kind)
			{
			case 12:
				normalized = new Int32Variant((int)((ByteValue)value).ByteValue2)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 17:
				normalized = new Int32Variant((int)((SByteBox)value).SByteValue)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 16:
				normalized = new Int32Variant((int)((UInt16Variant)value).Value)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 3:
				normalized = new Int32Variant((int)((UInt32Value)value).UInt32Value2)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 14:
				normalized = new Int64Box((long)((UInt64Value)value).UInt64Value2)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 15:
				normalized = new Int32Variant(((BooleanVariant)value).Value ? 1 : 0)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 6:
				normalized = new Int32Variant((int)((CharValue)value).CharValue2)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 7:
			{
				object content = value.Value;
				if (content == null)
				{
					normalized = value;
					break;
				}
				Type type = content.GetType();
				if (type.HasElementType && !type.IsArray)
				{
					type = type.GetElementType();
				}
				normalized = ((type != null && !type.IsValueType && !type.IsEnum) ? value : StackValue.Create(content, type));
				break;
			}
			case 26:
				normalized = new Int32Variant((int)((Int16Value)value).Int16Value2)
				{
					DeclaredType = value.DeclaredType
				};
				break;
			case 22:
				normalized = new DoubleValue
				{
					DoubleValue2 = ((SingleBox)value).SingleValue,
					DeclaredType = value.DeclaredType
				};
				break;
			default:
				normalized = value;
				break;
			}
		}
		if (CachedValue != null)
		{
			if (CurrentFrame != null)
			{
				ValueStack.Push(CurrentFrame);
			}
			CurrentFrame = CachedValue;
		}
		CachedValue = normalized;
	}

	private static void EmitByteType(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(byte));
	}

	private StackValue[] ReadArgumentValues()
	{
		ArgumentInfo[] locals = Context2.Locals;
		int count = locals.Length;
		StackValue[] values = new StackValue[count];
		for (int i = 0; i < count; i++)
		{
			values[i] = StackValue.Create(null, ResolveType(locals[i].TypeToken, false));
		}
		return values;
	}

	private static StackValue ShiftValues(StackValue left, StackValue right, bool isUnsigned)
	{
		if (left.Kind == 1)
		{
			if (right.Kind == 1)
			{
				int value = ((Int32Variant)left).Value;
				int shift = ((Int32Variant)right).Value;
				if (!isUnsigned)
				{
					return new Int32Variant(value >> shift);
				}
				return new Int32Variant((int)((uint)value >> shift));
			}
			if (right.Kind == 19)
			{
				return ShiftValues(left, new Int32Variant(Convert.ToInt32(right.Value)), isUnsigned);
			}
		}
		if (left.Kind == 13)
		{
			if (right.Kind == 1)
			{
				long value = ((Int64Box)left).Int64Value;
				int shift = ((Int32Variant)right).Value;
				if (!isUnsigned)
				{
					return new Int64Box(value >> shift);
				}
				return new Int64Box((long)((ulong)value >> shift));
			}
			if (right.Kind == 19)
			{
				return ShiftValues(left, new Int32Variant(Convert.ToInt32(right.Value)), isUnsigned);
			}
		}
		if (left.Kind == 19)
		{
			Type underlyingType = Enum.GetUnderlyingType(left.Value.GetType());
			if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
			{
				return ShiftValues(new Int64Box(Convert.ToInt64(left.Value)), right, isUnsigned);
			}
			return ShiftValues(new Int32Variant(Convert.ToInt32(left.Value)), right, isUnsigned);
		}
		throw new InvalidOperationException();
	}

	private void PushInt32(int value)
	{
		PushValue(new Int32Variant(value));
	}

	private static void ThrowUnsupported(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException(StringTable.Get(-1276475203));
	}

	private static void EmitYm(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecutePop();
	}

	private static void PushNegativeOne(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(-1);
	}

	private void InvokeMethod(int methodToken, Type[] typeArguments, Type[] methodArguments, bool isVirtualCall)
	{
		BodyReaderInstance.Stream.SetMarker(methodToken, 0);
		SkipOperand(BodyReaderInstance);
		MethodHeader header = ReadMethodBody(BodyReaderInstance);
		ThrowAccessViolation(header);
		int count = header.Parameters.Length;
		object[] arguments = new object[count];
		StackValue[] originals = new StackValue[count];
		if (CurrentType != null && isVirtualCall)
		{
			int first = (!header.IsStatic ? 1 : 0);
			Type[] parameterTypes = new Type[count - first];
			for (int i = count - 1; i >= first; i--)
			{
				parameterTypes[i - first] = ResolveType(header.Parameters[i].TypeToken, true);
			}
			MethodInfo method = CurrentType.GetMethod(header.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.GetProperty | BindingFlags.SetProperty, null, parameterTypes, null);
			CurrentType = null;
			if (method != null)
			{
				InvokeMethod(method, true);
				return;
			}
		}
		for (int i = count - 1; i >= 0; i--)
		{
			StackValue argument = PopValue();
			originals[i] = argument;
			ManagedReference reference = argument as ManagedReference;
			if (reference != null)
			{
				argument = LoadOperand(reference);
			}
			if (argument.DeclaredType != null)
			{
				argument = StackValue.Create(null, argument.DeclaredType).CopyFrom(argument);
			}
			StackValue converted = StackValue.Create(null, ResolveType(header.Parameters[i].TypeToken, true)).CopyFrom(argument);
			arguments[i] = converted.Value;
			if (i == 0 && isVirtualCall && !header.IsStatic && arguments[i] == null)
			{
				throw new NullReferenceException();
			}
		}
		MethodInterpreter nested = new MethodInterpreter(Context);
		object[] assemblies = new object[1] { Module.Assembly };
		object result;
		try
		{
			result = nested.RunFromStream(SourceStream, methodToken, arguments, typeArguments, methodArguments, assemblies);
		}
		finally
		{
			bool shifted = !header.IsStatic;
			for (int j = 0; j < count; j++)
			{
				int index;
				if (shifted)
				{
					index = j + 1;
					if (index == count)
					{
						index = 0;
					}
				}
				else
				{
					index = j;
				}
				ManagedReference target = originals[index] as ManagedReference;
				if (target != null)
				{
					StoreToTarget(target, StackValue.Create(arguments[index], null));
				}
			}
		}
		Type returnType = nested.ResolveType(nested.Context2.ReturnTypeToken, true);
		if (returnType != VoidType)
		{
			PushValue(StackValue.Create(result, returnType));
		}
	}

	private void ApplyComparison(bool first, bool second)
	{
		StackValue right = PopValue();
		StackValue left = PopValue();
		PushValue(AddValue(left, right, first, second));
	}

	private static Counters ReadValueRecord(ValueReader reader)
	{
		Counters counters = new Counters();
		counters.Depth = reader.ReadByte();
		counters.Size = reader.ReadUInt16();
		counters.Mark = (uint)reader.ReadInt32();
		counters.Flags = (uint)reader.ReadInt32();
		counters.Stamp = (uint)reader.ReadInt32();
		counters.Checksum = (uint)reader.ReadInt32();
		return counters;
	}

	private static void EmitSByteType(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushTypeAddress(typeof(sbyte));
	}

	private void MarkInterlockedCall(ref ExceptionFlag flag, MethodBase method, bool unused)
	{
		bool isInterlocked = false;
		if (method.DeclaringType == typeof(Interlocked) && method.IsStatic)
		{
			string name = method.Name;
			if (name == StringTable.Get(-1276473563) || name == StringTable.Get(-1276473553) || name == StringTable.Get(-1276473403) || name == StringTable.Get(-1276473355) || name == StringTable.Get(-1276473372) || name == StringTable.Get(-1276473452))
			{
				isInterlocked = true;
			}
		}
		if (!isInterlocked)
		{
			return;
		}
		try
		{
		}
		finally
		{
			Monitor.Enter(SyncRoot);
			flag.IsLocked = true;
		}
	}

	private static void ApplyBinaryOp(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		StackValue left = interpreter.PopValue();
		interpreter.PushValue(interpreter.ComputeBitwiseAnd(left, right));
	}

	private static void ConvertToIntPtr(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		IntPtr result;
		switch (value.Kind)
		{
		case 1:
			result = new IntPtr((long)checked((uint)((Int32Variant)value).Value));
			break;
		case 8:
			result = new IntPtr(checked((long)((DoubleValue)value).DoubleValue2));
			break;
		case 13:
			result = new IntPtr(checked((long)(ulong)((Int64Box)value).Int64Value));
			break;
		case 19:
			result = new IntPtr(checked((long)Convert.ToUInt64(((EnumBox)value).EnumValue)));
			break;
		default:
			throw new InvalidOperationException();
		}
		interpreter.PushValue(new NativeIntBox
		{
			NativeValue = result
		});
	}

	private static void EmitNumericLiteral(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushLocal(((ByteValue)operand).ByteValue2);
	}

	private static void StoreArrayElement(MethodInterpreter interpreter, StackValue operand)
	{
		object value = interpreter.PopValue().Value;
		long index = interpreter.PopInt64();
		Array array = (Array)interpreter.PopValue().Value;
		Type elementType = array.GetType().GetElementType();
		if (elementType == typeof(short))
		{
			StackValue converted = StackValue.Create(value, typeof(short));
			((short[])array)[index] = (short)converted.Value;
		}
		else if (elementType == typeof(ushort))
		{
			StackValue converted = StackValue.Create(value, typeof(ushort));
			((ushort[])array)[index] = (ushort)converted.Value;
		}
		else if (elementType == typeof(char))
		{
			StackValue converted = StackValue.Create(value, typeof(char));
			((char[])array)[index] = (char)converted.Value;
		}
		else if (elementType.IsEnum)
		{
			interpreter.StoreArrayElement(elementType, value, index, array);
		}
		else
		{
			interpreter.StoreArrayElement(typeof(short), value, index, array);
		}
	}

	private static void PushOne(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(0);
	}

	private static void EmitReturn(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.MarkAborted();
	}

	private static void BreakIntoDebugger(MethodInterpreter interpreter, StackValue operand)
	{
		Debugger.Break();
	}

	private void ApplyState(CallFrame frame)
	{
		ContentStream = frame.Reader;
		BaseOffset = frame.Offset;
	}

	private static string BuildErrorMessage(string first, string second)
	{
		string fullName = typeof(MethodInterpreter).Assembly.FullName;
		return StringTable.Get(-1276474878) + first + StringTable.Get(-1276474828) + second + StringTable.Get(-1276474842) + Environment.NewLine + Environment.NewLine + StringTable.Get(-1276474667) + fullName + StringTable.Get(-1276474682);
	}

	private bool HasPendingValues()
	{
		if (CachedValue != null)
		{
			return true;
		}
		return ValueStack.Count != 0;
	}

	private static object InvokeOrConstruct(MethodBase method, object target, object[] arguments)
	{
		if (method.IsConstructor)
		{
			object instance;
			try
			{
				instance = Activator.CreateInstance(method.DeclaringType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
			}
			catch (AmbiguousMatchException)
			{
				instance = ((ConstructorInfo)method).Invoke(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
			}
			return instance;
		}
		return method.Invoke(target, arguments);
	}

	private static void PushSeven(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(7);
	}

	private static void ConvertToDouble(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		double result;
		switch (value.Kind)
		{
		case 1:
			result = ((Int32Variant)value).Value;
			break;
		case 8:
			result = ((DoubleValue)value).DoubleValue2;
			break;
		case 13:
			result = ((Int64Box)value).Int64Value;
			break;
		case 19:
			result = Convert.ToUInt64(((EnumBox)value).EnumValue);
			break;
		default:
			throw new InvalidOperationException();
		}
		interpreter.PushValue(new DoubleValue { DoubleValue2 = result });
	}

	private static void EmitLoadOne(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadLocalVariable(1);
	}

	private static void PushTypeFromToken(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		Type type = interpreter.ResolveType(token, true);
		interpreter.LoadArrayElement(type);
	}

	private bool TryMatchGenericArgument(Type type, RecordHeader header, out int position)
	{
		position = 0;
		NamedEntry entry = (NamedEntry)header.Owner;
		if (TypeHelper.Unwrap(type).IsGenericParameter)
		{
			if (entry != null && !entry.IsActive)
			{
				return false;
			}
			return true;
		}
		Type expected = ResolveType(header.Length, false);
		if (!GenericMatcher.TryMatch(type, expected, out position))
		{
			return false;
		}
		return true;
	}

	private bool CanSkipInitOnlyField(FieldReference reference)
	{
		if (!reference.Field.IsInitOnly)
		{
			return true;
		}
		if (reference.Field.IsStatic != Context2.IsStatic)
		{
			return false;
		}
		if (Context2.IsStatic && Context2.Name != StringTable.Get(-1276473607))
		{
			return false;
		}
		Type type = reference.Field.DeclaringType;
		if (type.IsGenericType)
		{
			type = type.GetGenericTypeDefinition();
		}
		return ResolveType(Context2.DeclaringTypeToken, true) == type;
	}

	private static void ReadCurrentInt(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertTopToUInt32(true);
	}

	private static void ThrowUnsupportedSecond(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException(StringTable.Get(-1276473886));
	}

	private static void ThrowUnsupportedThird(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException(StringTable.Get(-1276473441));
	}

	private static void PushMethodOverride(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		MethodBase methodBase = interpreter.ResolveMethod(token);
		Type declaringType = methodBase.DeclaringType;
		Type type = interpreter.PopValue().Value.GetType();
		ParameterInfo[] parameters = methodBase.GetParameters();
		Type[] parameterTypes = new Type[parameters.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			parameterTypes[i] = parameters[i].ParameterType;
		}
		MethodBase found = null;
		for (Type current = type; current != null && current != declaringType; current = current.BaseType)
		{
			MethodInfo method = current.GetMethod(methodBase.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.ExactBinding, null, CallingConventions.Any, parameterTypes, null);
			if (method != null && method.GetBaseDefinition() == methodBase)
			{
				found = method;
				break;
			}
		}
		if (found == null)
		{
			found = methodBase;
		}
		interpreter.PushValue(new MethodValue { Method = found });
	}

	private static object InvokeSafely(MethodBase method, object target, object[] arguments, bool flag)
	{
		if (!RewriteFlags.Enabled)
		{
			return InvokeOrConstruct(method, target, arguments);
		}
		return InvokeMethod(method, target, arguments, flag);
	}

	[DebuggerNonUserCode]
	private MethodBase ResolveMethod(int token)
	{
		RecordHeader header = ResolveMethodBody(token);
		MethodBase methodBase = ResolveCallTarget(token, header);
		CheckSecurityAccess(methodBase);
		return methodBase;
	}

	private static void EmitThree(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushLocal(3);
	}

	private static void PushTypeValue(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		Type type = interpreter.ResolveType(token, true);
		interpreter.ExecuteBoxType(type);
	}

	private static void PushStaticType(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushTypeAddress(IntPtrType);
	}

	private void HandleException(object thrown)
	{
		Exception exception = thrown as Exception;
		if (exception != null)
		{
			RethrowException(exception);
		}
		ThrowObject(thrown);
	}

	private static void PushUnsignedValue(MethodInterpreter interpreter, StackValue operand)
	{
		uint target = ((UInt32Value)operand).UInt32Value2;
		interpreter.SetBranchTarget(target);
	}

	private static void EmitEight(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecutePop();
	}

	private static void DuplicateTopValue(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		interpreter.PushValue(interpreter.NegateValue(value));
	}

	public static void StableSort<T>(T[] items, Comparison<T> comparison)
	{
		KeyValuePair<int, T>[] keys = new KeyValuePair<int, T>[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			keys[i] = new KeyValuePair<int, T>(i, items[i]);
		}
		Array.Sort<KeyValuePair<int, T>, T>(keys, items, new IndexComparer<T>(comparison));
	}

	private void ReadInt32(bool checkOverflow)
	{
		StackValue value = PopValue();
		int result;
		switch (value.Kind)
		{
		case 0:
		{
			IntPtr native = ((NativeIntBox)value).NativeValue;
			if (IntPtr.Size == 4)
			{
				result = (int)native;
			}
			else
			{
				result = checkOverflow ? checked((int)(long)native) : (int)(long)native;
			}
			break;
		}
		case 1:
			result = ((Int32Variant)value).Value;
			break;
		case 8:
			result = checkOverflow ? checked((int)((DoubleValue)value).DoubleValue2) : (int)((DoubleValue)value).DoubleValue2;
			break;
		case 13:
			result = checkOverflow ? checked((int)((Int64Box)value).Int64Value) : (int)((Int64Box)value).Int64Value;
			break;
		case 19:
			result = checkOverflow ? checked((int)Convert.ToUInt64(((EnumBox)value).EnumValue)) : (int)Convert.ToUInt64(((EnumBox)value).EnumValue);
			break;
		default:
			throw new InvalidOperationException();
		}
		PushValue(new Int32Variant { Value = result });
	}

	private void SetElapsedTicks(long position)
	{
		BaseStream stream = ContentStream.Stream;
		stream.Position = position - BaseOffset;
	}

	private static void CompareEquality(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		StackValue left = interpreter.PopValue();
		interpreter.PushValue(new Int32Variant { Value = AreValuesEqual(left, right) ? 1 : 0 });
	}

	private StackValue BitwiseOr(StackValue left, StackValue right)
	{
		if (left.Kind == 1)
		{
			if (right.Kind == 1)
			{
				return new Int32Variant(((Int32Variant)left).Value | ((Int32Variant)right).Value);
			}
			if (right.Kind == 19)
			{
				int value = ((Int32Variant)left).Value;
				Type underlyingType = Enum.GetUnderlyingType(right.Value.GetType());
				if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
				{
					return new Int64Box(value | Convert.ToInt64(right.Value));
				}
				return new Int32Variant(value | Convert.ToInt32(right.Value));
			}
		}
		if (left.Kind == 13)
		{
			if (right.Kind == 13)
			{
				return new Int64Box(((Int64Box)left).Int64Value | ((Int64Box)right).Int64Value);
			}
			if (right.Kind == 19)
			{
				long value = ((Int64Box)left).Int64Value;
				return new Int64Box(value | Convert.ToInt64(right.Value));
			}
		}
		if (left.Kind == 19)
		{
			if (right.Kind == 1)
			{
				int value = ((Int32Variant)right).Value;
				Type underlyingType = Enum.GetUnderlyingType(left.Value.GetType());
				if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
				{
					return new Int64Box(Convert.ToInt64(left.Value) | value);
				}
				return new Int32Variant(Convert.ToInt32(left.Value) | value);
			}
			if (right.Kind == 13)
			{
				return new Int64Box(Convert.ToInt64(left.Value) | ((Int64Box)right).Int64Value);
			}
			if (right.Kind == 19)
			{
				Type leftType = Enum.GetUnderlyingType(left.Value.GetType());
				Type rightType = Enum.GetUnderlyingType(right.Value.GetType());
				if (leftType == typeof(long) || leftType == typeof(ulong) || rightType == typeof(long) || rightType == typeof(ulong))
				{
					return new Int64Box(Convert.ToInt64(left.Value) | Convert.ToInt64(right.Value));
				}
				return new Int32Variant(Convert.ToInt32(left.Value) | Convert.ToInt32(right.Value));
			}
		}
		throw new InvalidOperationException();
	}

	private static void CreateArray(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		Type elementType = interpreter.ResolveType(token, true);
		StackValue top = interpreter.PopValue();
		int length;
		Int32Variant intValue = top as Int32Variant;
		if (intValue != null)
		{
			length = intValue.Value;
		}
		else
		{
			NativeIntBox nativeValue = top as NativeIntBox;
			if (nativeValue != null)
			{
				length = nativeValue.NativeValue.ToInt32();
			}
			else
			{
				NativeUIntBox unsignedValue = top as NativeUIntBox;
				if (unsignedValue == null)
				{
					throw new Exception();
				}
				length = (int)unsignedValue.NativeValue.ToUInt32();
			}
		}
		Array array = Array.CreateInstance(elementType, length);
		interpreter.PushValue(new ArrayRef
		{
			ArrayValue = array
		});
	}

	private static void EmitIdentifier(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.StoreArgument(((ByteValue)operand).ByteValue2);
	}
}
