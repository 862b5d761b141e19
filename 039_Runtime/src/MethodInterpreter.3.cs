using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

internal sealed partial class MethodInterpreter
{
	private static void LoadNullConstant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(TypeHelper.Q);
	}

	private static void LoadFieldValue(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		FieldInfo fieldInfo = interpreter.ResolveFieldCached(token);
		StackValue value = interpreter.PopValue();
		ManagedReference reference = value as ManagedReference;
		if (reference != null)
		{
			value = interpreter.LoadOperand(reference);
		}
		object target = value.Q;
		if (target == null)
		{
			throw new NullReferenceException();
		}
		interpreter.PushValue(StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(fieldInfo.GetValue(target), fieldInfo.FieldType));
	}

	private static BindingFlags GetMemberBindingFlags(bool isStatic)
	{
		BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic;
		if (isStatic)
		{
			bindingFlags |= BindingFlags.Static;
		}
		else
		{
			bindingFlags |= BindingFlags.Instance;
		}
		return bindingFlags;
	}

	private void EnterBlock(StackValue operand)
	{
		if (((Int32Variant)this.PopValue()).Value != 0)
		{
			this.ControlStack.Push(new MethodInterpreter.ControlBlock(this.ByteOffset, this.InstanceTarget));
			this.HasInstance = false;
		}
		PopControlBlock();
	}

	private void ApplyBinaryOperator(bool isUnsigned)
	{
		StackValue right = this.PopValue();
		StackValue left = this.PopValue();
		this.PushValue(DivideValues(left, right, isUnsigned));
	}

	private void BeginRead(Stream stream, string name)
	{
		LoadBody(stream, 0L, name);
	}

	[Conditional("DEBUG")]
	public static void LogDebug(string message)
	{
	}

	private static void JumpIfFalse(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		bool flag = false;
		switch (value.g)
		{
		case 0:
			flag = ((NativeIntBox)value).NativeValue == IntPtr.Zero;
			break;
		case 1:
			flag = ((Int32Variant)value).Value == 0;
			break;
		default:
			switch (value.g)
			{
			case 13:
				flag = ((Int64Box)value).Int64Value == 0L;
				break;
			default:
				if (value.g != 7)
				{
					flag = (value.Q == null);
				}
				else
				{
					flag = (((ObjectBox)value).Payload == null);
				}
				break;
			case 19:
				flag = !Convert.ToBoolean(((EnumBox)value).EnumValue);
				break;
			case 20:
				flag = (((NativeUIntBox)value).NativeValue == UIntPtr.Zero);
				break;
			}
			break;
		}
		if (flag)
		{
			uint target = ((UInt32Value)operand).UInt32Value2;
			interpreter.SetBranchTarget(target);
		}
	}

	private static void PushInt32Type(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(int));
	}

	private static void PushInt32Constant(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(3);
	}

	private static void ConvertToIntPtrUnchecked(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToIntPtr2(false);
	}

	private static Counters[] ReadOperandArray(ValueReader reader)
	{
		int count = reader.zg7IT321By0PKMq8();
		Counters[] array = new Counters[count];
		for (int i = 0; i < count; i++)
		{
			array[i] = ReadValueRecord(reader);
		}
		return array;
	}

	public object Execute(Stream stream, string name, object[] args)
	{
		return Invoke2(stream, name, args, null, null, null);
	}

	private static bool IsGreaterThan(StackValue left, StackValue right)
	{
		bool result = false;
		switch (left.g)
		{
		case 1:
			if (right.g == 19)
			{
				return MethodInterpreter.IsGreaterThan(left, new Int32Variant(Convert.ToInt32(((EnumBox)right).EnumValue)));
			}
			result = (((Int32Variant)left).Value > ((Int32Variant)right).Value);
			break;
		case 8:
		{
			double leftValue = ((DoubleValue)left).DoubleValue2;
			double rightValue = ((DoubleValue)right).DoubleValue2;
			if (double.IsNaN(leftValue) || double.IsNaN(rightValue))
			{
				result = false;
			}
			else
			{
				result = (leftValue > rightValue);
			}
			break;
		}
		case 13:
			if (right.g == 19)
			{
				return MethodInterpreter.IsGreaterThan(left, new Int64Box(Convert.ToInt64(((EnumBox)right).EnumValue)));
			}
			if (right.g == 1)
			{
				return MethodInterpreter.IsGreaterThan(left, new Int64Box((long)((Int32Variant)right).Value));
			}
			result = (((Int64Box)left).Int64Value > ((Int64Box)right).Int64Value);
			break;
		case 19:
			return MethodInterpreter.IsGreaterThan(new Int64Box(Convert.ToInt64(((EnumBox)left).EnumValue)), right);
		}
		return result;
	}

	private static void PushInt16Type(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(short));
	}

	private bool TryGetArrayReference(MethodBase method, object instance, ref object result, object[] args)
	{
		if (!method.IsStatic && instance != null && method.Name.Equals(StringTable.aud(-1276473796), StringComparison.Ordinal))
		{
			MethodInfo methodInfo = method as MethodInfo;
			if (methodInfo != null)
			{
				Type returnType = methodInfo.ReturnType;
				if (returnType.IsByRef)
				{
					returnType = returnType.GetElementType();
					int count = args.Length;
					if (count >= 1 && args[0] is int)
					{
						int[] indices = new int[count];
						for (int i = 0; i < count; i++)
						{
							indices[i] = (int)args[i];
						}
						ArrayValue arrayValue = new ArrayValue();
						arrayValue.ValueType = (Array)instance;
						arrayValue.Payload = indices;
						((TypedValue)arrayValue).ValueType = returnType;
						result = arrayValue;
						return true;
					}
				}
			}
		}
		return false;
	}

	private static void PushTrue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToInt16(true);
	}

	private static void LoadFieldAddress2(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		FieldInfo fieldInfo = interpreter.ResolveFieldCached(token);
		StackValue value = interpreter.PopValue();
		ManagedReference reference = value as ManagedReference;
		object target;
		if (reference != null)
		{
			target = interpreter.LoadOperand(reference).Q;
		}
		else
		{
			target = value.Q;
		}
		interpreter.PushValue(new FieldReference(fieldInfo, target, reference));
	}

	private void InvokeMethod(StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		MethodBase methodBase = this.ResolveMethod(token);
		Type declaringType = methodBase.DeclaringType;
		ParameterInfo[] parameters = methodBase.GetParameters();
		int count = parameters.Length;
		object[] array = new object[count];
		Dictionary<int, ManagedReference> dictionary = new Dictionary<int, ManagedReference>();
		for (int i = count - 1; i >= 0; i--)
		{
			StackValue value = this.PopValue();
			ManagedReference reference = value as ManagedReference;
			if (reference != null)
			{
				dictionary.Add(i, reference);
				value = this.LoadOperand(reference);
			}
			if (value.w != null)
			{
				value = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(null, value.w).ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(value);
			}
			StackValue converted = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(null, parameters[i].ParameterType).ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(value);
			array[i] = converted.Q;
		}
		object obj;
		try
		{
			obj = InvokeSafely(methodBase, null, array, false);
		}
		catch (TargetInvocationException ex)
		{
			Exception innerException = ex.InnerException;
			this.HandleException(innerException ?? ex);
			return;
		}
		foreach (KeyValuePair<int, ManagedReference> keyValuePair in dictionary)
		{
			StoreToTarget(keyValuePair.Value, StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(array[keyValuePair.Key], null));
		}
		this.PushValue(StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(obj, declaringType));
	}

	private bool IsInstanceCompatible(StackValue value, Type targetType)
	{
		object target = value.Q;
		if (target == null)
		{
			return true;
		}
		Type type = value.w ?? target.GetType();
		if (type == targetType || targetType.IsAssignableFrom(type))
		{
			return true;
		}
		if (!type.IsValueType && !targetType.IsValueType)
		{
			if (Marshal.IsComObject(target))
			{
				IntPtr zero = IntPtr.Zero;
				try
				{
					zero = Marshal.GetComInterfaceForObject(target, targetType);
				}
				catch (ArgumentException)
				{
				}
				catch (InvalidCastException)
				{
				}
				if (zero != IntPtr.Zero)
				{
					try
					{
						Marshal.Release(zero);
					}
					catch
					{
					}
					return true;
				}
			}
			else if (IsTransparentProxy(target))
			{
				return true;
			}
		}
		return false;
	}

	private bool TryInvokeSpecialMethod(MethodBase method, object instance, ref object result, object[] args)
	{
		Type declaringType = method.DeclaringType;
		if (declaringType == null)
		{
			return false;
		}
		if (TypeHelper.I8tAFWFY5DJpGzO2UkJSL3AgFp(declaringType))
		{
			string name = method.Name;
			if (name.Equals(StringTable.aud(-1276475048), StringComparison.Ordinal))
			{
				result = (instance != null);
			}
			else if (name.Equals(StringTable.aud(-1276475061), StringComparison.Ordinal))
			{
				if (instance == null)
				{
					bool? missing = null;
					return missing.Value;
				}
				result = instance;
			}
			else if (name.Equals(StringTable.aud(-1276475013), StringComparison.Ordinal))
			{
				int count = args.Length;
				if (count == 0)
				{
					result = instance;
				}
				else
				{
					if (count != 1)
					{
						return false;
					}
					if (instance != null)
					{
						result = instance;
					}
					else
					{
						result = args[0];
					}
				}
			}
			else
			{
				if (instance != null || method.IsStatic)
				{
					return false;
				}
				result = null;
			}
			return true;
		}
		if (declaringType == MethodInterpreter.AssemblyType)
		{
			string name = method.Name;
			if (name.Equals(StringTable.aud(-1276475117), StringComparison.Ordinal))
			{
				result = TypeHelper.K;
				return true;
			}
			if (this.ArgumentValues != null && name.Equals(StringTable.aud(-1276475122), StringComparison.Ordinal))
			{
				foreach (object obj in this.ArgumentValues)
				{
					Assembly assembly = obj as Assembly;
					if (assembly != null)
					{
						result = assembly;
						return true;
					}
				}
			}
		}
		else if (declaringType == MethodInterpreter.MethodBaseType)
		{
			if (method.Name.Equals(StringTable.aud(-1276475097), StringComparison.Ordinal))
			{
				if (this.ArgumentValues != null)
				{
					foreach (object obj2 in this.ArgumentValues)
					{
						MethodBase methodBase = obj2 as MethodBase;
						if (methodBase != null)
						{
							result = methodBase;
							return true;
						}
					}
				}
				result = MethodBase.GetCurrentMethod();
				return true;
			}
		}
		else if (declaringType.IsArray && declaringType.GetArrayRank() >= 2)
		{
			return this.TryGetArrayReference(method, instance, ref result, args);
		}
		return false;
	}

	private object RunFromStream(Stream stream, int offset, object[] args, Type[] methodTypeArguments, Type[] typeArguments, object[] argumentValues)
	{
		this.SourceStream = stream;
		LoadBody(stream, (long)offset, null);
		return this.RunMethodBody(args, methodTypeArguments, typeArguments, argumentValues);
	}

	private static void PushUninitialized(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertTopToInt64(false);
	}

	private static void ThrowNotSupported(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException(StringTable.aud(-1276473409));
	}

	private static void PushBoolean(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToIntPtr(false);
	}

	private static void PushValue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushValue(operand);
	}

	private static void PushConstantInt(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(4);
	}

	private void PushLocal(int index)
	{
		this.PushValue(this.ArgumentStackValues[index].ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6AColBbljuUqr7sTOFx9F());
	}

	private static void LoadTypeToken(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		Type type = interpreter.ResolveType(token, true);
		interpreter.PushTypeAddress(type);
	}

	private void StoreLocal(int index)
	{
		StackValue value = this.PopValue();
		if (value is ManagedReference)
		{
			this.ArgumentStackValues[index] = value;
			return;
		}
		this.ArgumentStackValues[index].ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(value);
	}

	private void ConvertToSByte(bool checkOverflow)
	{
		StackValue value = this.PopValue();
		switch (value.g)
		{
		case 0:
			if (IntPtr.Size == 4)
			{
				sbyte fromInt;
				if (checkOverflow)
				{
					fromInt = checked((sbyte)((int)((IntPtr)((NativeIntBox)value).NativeValue)));
				}
				else
				{
					fromInt = (sbyte)((int)((IntPtr)((NativeIntBox)value).NativeValue));
				}
				this.PushValue(new Int32Variant
				{
					Value = (int)fromInt
				});
				return;
			}
			sbyte fromLong;
			if (checkOverflow)
			{
				fromLong = checked((sbyte)((long)((IntPtr)((NativeIntBox)value).NativeValue)));
			}
			else
			{
				fromLong = (sbyte)((long)((IntPtr)((NativeIntBox)value).NativeValue));
			}
			this.PushValue(new Int32Variant
			{
				Value = (int)fromLong
			});
			return;
		case 1:
		{
			sbyte fromInt32;
			if (checkOverflow)
			{
				fromInt32 = checked((sbyte)((Int32Variant)value).Value);
			}
			else
			{
				fromInt32 = (sbyte)((Int32Variant)value).Value;
			}
			this.PushValue(new Int32Variant
			{
				Value = (int)fromInt32
			});
			return;
		}
		default:
			switch (value.g)
			{
			case 8:
			{
				sbyte fromDouble;
				if (checkOverflow)
				{
					fromDouble = checked((sbyte)((DoubleValue)value).DoubleValue2);
				}
				else
				{
					fromDouble = (sbyte)((DoubleValue)value).DoubleValue2;
				}
				this.PushValue(new Int32Variant
				{
					Value = (int)fromDouble
				});
				return;
			}
			case 13:
			{
				sbyte fromInt64;
				if (checkOverflow)
				{
					fromInt64 = checked((sbyte)((Int64Box)value).Int64Value);
				}
				else
				{
					fromInt64 = (sbyte)((Int64Box)value).Int64Value;
				}
				this.PushValue(new Int32Variant
				{
					Value = (int)fromInt64
				});
				return;
			}
			case 19:
			{
				sbyte fromEnum;
				if (checkOverflow)
				{
					fromEnum = checked((sbyte)Convert.ToUInt64(((EnumBox)value).EnumValue));
				}
				else
				{
					fromEnum = (sbyte)Convert.ToUInt64(((EnumBox)value).EnumValue);
				}
				this.PushValue(new Int32Variant
				{
					Value = (int)fromEnum
				});
				return;
			}
			}
			throw new InvalidOperationException();
		}
	}

	private object RunMethodBody(object[] args, Type[] methodTypeArguments, Type[] typeArguments, object[] argumentValues)
	{
		RunClassConstructor();
		if (args == null)
		{
			args = EmptyArrays<object>.Q;
		}
		this.ArgumentValues = argumentValues;
		this.MethodTypeArguments = methodTypeArguments;
		this.TypeArguments = typeArguments;
		this.ConstantPool = CoerceArguments(args);
		this.ArgumentStackValues = ReadArgumentValues();
		object result = null;
		try
		{
			using (ByteArraySegmentStream stream = new ByteArraySegmentStream(this.ILBytes))
			{
				using (this.ContentStream = new ValueReader(stream))
				{
					this.ArgumentCount = (uint)((BaseStream)stream).S;
					this.IsAborted = false;
					this.PendingBranchTarget = null;
					this.BodyLength = 0u;
					this.ByteOffset = 0u;
					ClearState();
					ResetExecution();
				}
			}
			Type type = this.ResolveType(this.Context2.I, false);
			if (type != MethodInterpreter.VoidType && HasPendingValues())
			{
				result = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(null, type).ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(this.PopValue()).Q;
			}
		}
		finally
		{
			for (int i = 0; i < this.Context2.g.Length; i++)
			{
				ArgumentDescriptor descriptor = this.Context2.g[i];
				if (descriptor.g)
				{
					ArrayHolder holder = (ArrayHolder)this.ConstantPool[i];
					Type type2 = this.ResolveType(descriptor.Q, false);
					args[i] = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(null, type2.GetElementType()).ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(holder.Q).Q;
				}
			}
			this.ArgumentValues = null;
			this.ConstantPool = null;
			this.ArgumentStackValues = null;
		}
		return result;
	}

	private static void LoadMethodBase(MethodInterpreter interpreter, StackValue operand)
	{
		MethodBase method = ((MethodValue)interpreter.PopValue()).Method;
		interpreter.InvokeMethod(method, false);
	}

	private static void BranchIfGreater(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		if (MethodInterpreter.IsGreaterThan(interpreter.PopValue(), right))
		{
			uint target = ((UInt32Value)operand).UInt32Value2;
			interpreter.SetBranchTarget(target);
		}
	}

	private static void PushUnsignedGreater(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		StackValue left = interpreter.PopValue();
		interpreter.PushValue(new Int32Variant(MethodInterpreter.IsGreaterUnsigned(left, right) ? 1 : 0));
	}

	private static StackValue DivideValues2(StackValue left, StackValue right, bool isUnsigned)
	{
		if (!isUnsigned)
		{
			long dividend = ((Int64Box)left).Int64Value;
			long divisor = ((Int64Box)right).Int64Value;
			return new Int64Box(dividend / divisor);
		}
		ulong unsignedDividend = (ulong)((Int64Box)left).Int64Value;
		ulong unsignedDivisor = (ulong)((Int64Box)right).Int64Value;
		return new Int64Box((long)(unsignedDividend / unsignedDivisor));
	}

	private static void LoadIndirect(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToByte(false);
	}

	private void ExecuteLoop(bool isRetry)
	{
		uint end = this.ArgumentCount;
		for (;;)
		{
			try
			{
				while (!this.IsAborted)
				{
					if (this.PendingBranchTarget != null)
					{
						this.ByteOffset = this.PendingBranchTarget.Value;
						ulong offset = this.ByteOffset;
						SetElapsedTicks((long)offset);
						this.PendingBranchTarget = null;
					}
					else if (this.ByteOffset >= end)
					{
						break;
					}
					DispatchOpcode();
				}
			}
			catch (Exception ex)
			{
				ResolveHandlers(ex, 0u);
				if (!isRetry)
				{
					this.ExecuteLoop(true);
					break;
				}
				continue;
			}
			break;
		}
	}

	private static void PushNullObject(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushValue(new ObjectBox());
	}

	private static void StoreArrayElement2(MethodInterpreter interpreter, StackValue operand)
	{
		object value = interpreter.PopValue().Q;
		long index = interpreter.PopInt64();
		Array array = (Array)interpreter.PopValue().Q;
		Type elementType = array.GetType().GetElementType();
		if (elementType == typeof(int))
		{
			StackValue converted = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(value, typeof(int));
			((int[])array)[index] = (int)converted.Q;
			return;
		}
		if (elementType == typeof(uint))
		{
			StackValue converted2 = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(value, typeof(uint));
			((uint[])array)[index] = (uint)converted2.Q;
			return;
		}
		if (elementType.IsEnum)
		{
			interpreter.StoreArrayElement(elementType, value, index, array);
			return;
		}
		interpreter.StoreArrayElement(typeof(int), value, index, array);
	}

	private void ConvertToIntPtr2(bool checkOverflow)
	{
		StackValue value = this.PopValue();
		bool is32Bit = IntPtr.Size == 4;
		switch (value.g)
		{
		case 0:
			if (is32Bit)
			{
				IntPtr fromNative;
				if (checkOverflow)
				{
					fromNative = new IntPtr(checked((int)((NativeIntBox)value).NativeValue));
				}
				else
				{
					fromNative = new IntPtr((int)((NativeIntBox)value).NativeValue);
				}
				this.PushValue(new NativeIntBox
				{
					NativeValue = fromNative
				});
				return;
			}
			else
			{
				IntPtr fromNative64;
				if (checkOverflow)
				{
					fromNative64 = new IntPtr((long)((NativeIntBox)value).NativeValue);
				}
				else
				{
					fromNative64 = new IntPtr((long)((NativeIntBox)value).NativeValue);
				}
				this.PushValue(new NativeIntBox
				{
					NativeValue = fromNative64
				});
				return;
			}
		case 1:
		{
			int intValue = ((Int32Variant)value).Value;
			IntPtr fromInt;
			if (checkOverflow)
			{
				fromInt = new IntPtr(intValue);
			}
			else
			{
				fromInt = new IntPtr(intValue);
			}
			this.PushValue(new NativeIntBox
			{
				NativeValue = fromInt
			});
			return;
		}
		default:
			switch (value.g)
			{
			case 8:
			{
				double doubleValue = ((DoubleValue)value).DoubleValue2;
				if (is32Bit)
				{
					IntPtr fromDouble;
					if (checkOverflow)
					{
						fromDouble = new IntPtr(checked((int)doubleValue));
					}
					else
					{
						fromDouble = new IntPtr((int)doubleValue);
					}
					this.PushValue(new NativeIntBox
					{
						NativeValue = fromDouble
					});
					return;
				}
				else
				{
					IntPtr fromDouble64;
					if (checkOverflow)
					{
						fromDouble64 = new IntPtr(checked((long)doubleValue));
					}
					else
					{
						fromDouble64 = new IntPtr((long)doubleValue);
					}
					this.PushValue(new NativeIntBox
					{
						NativeValue = fromDouble64
					});
					return;
				}
			}
			case 13:
			{
				long longValue = ((Int64Box)value).Int64Value;
				if (is32Bit)
				{
					IntPtr fromLong;
					if (checkOverflow)
					{
						fromLong = new IntPtr(checked((int)longValue));
					}
					else
					{
						fromLong = new IntPtr((int)longValue);
					}
					this.PushValue(new NativeIntBox
					{
						NativeValue = fromLong
					});
					return;
				}
				else
				{
					IntPtr fromLong64;
					if (checkOverflow)
					{
						fromLong64 = new IntPtr(longValue);
					}
					else
					{
						fromLong64 = new IntPtr(longValue);
					}
					this.PushValue(new NativeIntBox
					{
						NativeValue = fromLong64
					});
					return;
				}
			}
			case 19:
			{
				IntPtr fromEnum;
				if (checkOverflow)
				{
					fromEnum = new IntPtr(checked((long)Convert.ToUInt64(((EnumBox)value).EnumValue)));
				}
				else
				{
					fromEnum = new IntPtr((long)Convert.ToUInt64(((EnumBox)value).EnumValue));
				}
				this.PushValue(new NativeIntBox
				{
					NativeValue = fromEnum
				});
				return;
			}
			}
			throw new InvalidOperationException();
		}
	}

	private static void CopyTop(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushValue(operand);
	}

	private static void CopyValue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushValue(operand);
	}

	private static void PushFlagTrue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ReadInt32(true);
	}

	private static void PushSByteType(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadArrayElement(typeof(sbyte));
	}

	private ArgumentInfo[] ReadSlots(ValueReader reader)
	{
		ArgumentInfo[] array = new ArgumentInfo[(int)reader.zg7IT321By0PKMq8()];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = this.ReadSlot(reader);
		}
		return array;
	}

	private static void ThrowObject(object exception)
	{
		throw (Exception)exception;
	}

	private static bool IsGreaterUnsigned(StackValue left, StackValue right)
	{
		bool result = false;
		switch (left.g)
		{
		case 0:
			if (right.g == 7 && right.Q == null)
			{
				result = (((NativeIntBox)left).NativeValue != IntPtr.Zero);
			}
			else
			{
				result = (((NativeIntBox)left).NativeValue != ((NativeIntBox)right).NativeValue);
			}
			break;
		case 1:
			result = (((uint)((Int32Variant)left).Value) > (uint)((Int32Variant)right).Value);
			break;
		case 7:
			result = (((ObjectBox)left).Payload != ((ObjectBox)right).Payload);
			break;
		default:
			switch (left.g)
			{
			case 8:
			{
				double leftValue = ((DoubleValue)left).DoubleValue2;
				double rightValue = ((DoubleValue)right).DoubleValue2;
				result = (leftValue > rightValue || double.IsNaN(leftValue) || double.IsNaN(rightValue));
				break;
			}
			case 13:
				result = ((ulong)((Int64Box)left).Int64Value > (ulong)((Int64Box)right).Int64Value);
				break;
			case 19:
			{
				long leftLong = Convert.ToInt64(((EnumBox)left).EnumValue);
				long rightLong;
				if (right.g == 1)
				{
					rightLong = ((Int32Variant)right).Value;
				}
				else
				{
					rightLong = Convert.ToInt64(((EnumBox)right).EnumValue);
				}
				result = (leftLong > rightLong);
				break;
			}
			case 20:
				if (right.g == 7 && right.Q == null)
				{
					result = (((NativeUIntBox)left).NativeValue != UIntPtr.Zero);
				}
				else
				{
					result = (((NativeUIntBox)left).NativeValue != ((NativeUIntBox)right).NativeValue);
				}
				break;
			case 25:
				if (right.g == 7 && right.Q == null)
				{
					result = true;
				}
				else
				{
					result = (((StructBox)left).Payload != ((StructBox)right).Payload);
				}
				break;
			default:
				result = (left.Q != right.Q);
				break;
			}
			break;
		}
		return result;
	}

	private static StackValue MultiplyValues(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
	{
		if (!isUnsigned)
		{
			long leftValue = ((Int64Box)left).Int64Value;
			long rightValue = ((Int64Box)right).Int64Value;
			long product;
			if (checkOverflow)
			{
				product = checked(leftValue * rightValue);
			}
			else
			{
				product = leftValue * rightValue;
			}
			return new Int64Box(product);
		}
		ulong leftUnsigned = (ulong)((Int64Box)left).Int64Value;
		ulong rightUnsigned = (ulong)((Int64Box)right).Int64Value;
		ulong unsignedProduct;
		if (checkOverflow)
		{
			unsignedProduct = checked(leftUnsigned * rightUnsigned);
		}
		else
		{
			unsignedProduct = leftUnsigned * rightUnsigned;
		}
		return new Int64Box((long)unsignedProduct);
	}

	private static void RethrowCurrent(MethodInterpreter interpreter, StackValue operand)
	{
		if (interpreter.InstanceTarget == null)
		{
			throw new InvalidOperationException();
		}
		interpreter.HandleException(interpreter.InstanceTarget);
	}

	private static void PushMethodBase(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		MethodBase methodBase = interpreter.ResolveMethod(token);
		interpreter.PushValue(new MethodValue
		{
			Method = methodBase
		});
	}

	private ArgumentInfo ReadSlot(ValueReader reader)
	{
		return new ArgumentInfo
		{
			Q = reader.GzIhTUXsnq1nVlxoUQo505o()
		};
	}

	private static bool AlwaysFalse()
	{
		return false;
	}

	private void StoreArgument(int index)
	{
		StackValue value = this.PopValue();
		this.ConstantPool[index].ks3nk7pe9uwrqgxdqsn83mebqxnu32c6V6ACVaBAU7qXf3MfAlkgcEc6Nt(value);
	}

	private static bool IsLessThan(StackValue left, StackValue right)
	{
		bool result = false;
		switch (left.g)
		{
		case 1:
			if (right.g == 19)
			{
				return MethodInterpreter.IsLessThan(left, new Int32Variant(Convert.ToInt32(((EnumBox)right).EnumValue)));
			}
			result = (((Int32Variant)left).Value < ((Int32Variant)right).Value);
			break;
		case 8:
			result = (((DoubleValue)left).DoubleValue2 < ((DoubleValue)right).DoubleValue2);
			break;
		case 13:
			if (right.g == 19)
			{
				return MethodInterpreter.IsLessThan(left, new Int64Box(Convert.ToInt64(((EnumBox)right).EnumValue)));
			}
			if (right.g == 1)
			{
				return MethodInterpreter.IsLessThan(left, new Int64Box((long)((Int32Variant)right).Value));
			}
			result = (((Int64Box)left).Int64Value < ((Int64Box)right).Int64Value);
			break;
		case 19:
			return MethodInterpreter.IsLessThan(new Int64Box(Convert.ToInt64(((EnumBox)left).EnumValue)), right);
		}
		return result;
	}

	private static void PushByteValue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(2);
	}

	private static void PushFalse(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.DuplicateTopValue(false);
	}
}
