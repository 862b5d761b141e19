/*
 * Runs part of a stack-based interpreter. Static opcode handlers receive the interpreter and a
 * decoded operand, then work on its value stack: they pop StackValue objects, dispatch on their
 * Kind code and push new boxes. ReadOperand decodes each operand and advances ByteOffset by its
 * size. Branches are recorded through SetBranchTarget rather than taken at once. CoerceArguments
 * wraps incoming reflection arguments, and InvokeMethod sends outgoing calls through reflection
 * until a method is hot or needs special handling, then uses an invoker cached across threads
 * under locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using System.Threading;

internal sealed partial class MethodInterpreter
{
	/// <summary>
	/// Pops one value and pushes it as an Int64Box, dispatching on Kind: 0 is a native integer, 1
	/// is Int32, 13 is Int64, 19 is an enum read through Convert.ToUInt64, and 8 is a double. For
	/// the double case a checked cast throws OverflowException when the value is out of range,
	/// while the unchecked cast truncates toward zero (3.9 becomes 3). Any other Kind throws
	/// InvalidOperationException.
	/// </summary>
	private void ConvertTopToInt64(bool checkOverflow)
	{
		StackValue value = PopValue();
		int kind = value.Kind;
		if (kind <= 1)
		{
			switch (kind)
			{
			case 0:
				PushValue(new Int64Box
				{
					Int64Value = ((!checkOverflow) ? ((long)(IntPtr)((NativeIntBox)value).NativeValue) : ((long)(IntPtr)((NativeIntBox)value).NativeValue))
				});
				return;
			case 1:
				PushValue(new Int64Box
				{
					Int64Value = ((!checkOverflow) ? ((Int32Variant)value).Value : ((Int32Variant)value).Value)
				});
				return;
			}
		}
		else
		{
			switch (kind)
			{
			case 13:
				PushValue(new Int64Box
				{
					Int64Value = ((!checkOverflow) ? ((Int64Box)value).Int64Value : ((Int64Box)value).Int64Value)
				});
				return;
			case 19:
				PushValue(new Int64Box
				{
					Int64Value = ((!checkOverflow) ? ((long)Convert.ToUInt64(((EnumBox)value).EnumValue)) : checked((long)Convert.ToUInt64(((EnumBox)value).EnumValue)))
				});
				return;
			case 8:
				PushValue(new Int64Box
				{
					Int64Value = ((!checkOverflow) ? ((long)((DoubleValue)value).DoubleValue2) : checked((long)((DoubleValue)value).DoubleValue2))
				});
				return;
			}
		}
		throw new InvalidOperationException();
	}

	private void MarkAborted()
	{
		IsAborted = true;
	}

	/// <summary>
	/// Builds one stack slot per argument descriptor in Context2, so the arguments array must have
	/// at least that many entries. A value's runtime type is used unless the declared element type
	/// is special, in which case the declared type is kept. Null arguments also keep the declared
	/// type.
	/// </summary>
	private StackValue[] CoerceArguments(object[] arguments)
	{
		ArgumentDescriptor[] descriptors = Context2.Arguments;
		int count = descriptors.Length;
		StackValue[] array = new StackValue[count];
		for (int i = 0; i < count; i++)
		{
			object argument = arguments[i];
			Type declaredType = ResolveType(descriptors[i].TypeToken, false);
			Type actualType = null;
			Type elementType = TypeHelper.GetInnermostElementType(declaredType);
			if (elementType == TypeHelper.SpecialType || TypeHelper.IsSpecialType(elementType))
			{
				actualType = declaredType;
			}
			else
			{
				actualType = ((argument != null) ? argument.GetType() : declaredType);
			}
			// Throws only when every one of these holds: the argument is non-null, its type is not
			// assignable to the declared type, the declared type is by-ref, and its element type
			// also rejects the argument's type.
			if (argument != null && !declaredType.IsAssignableFrom(actualType) && declaredType.IsByRef && !declaredType.GetElementType().IsAssignableFrom(actualType))
			{
				throw new ArgumentException(string.Format(StringTable.GetString(-1276474970), actualType, declaredType));
			}
			array[i] = StackValue.FromObject(argument, actualType);
		}
		// For an instance method on a value type, slot 0 holds the receiver and is wrapped in an
		// ArrayHolder. The by-ref loop below runs afterwards, so if slot 0 is also marked by-ref
		// it ends up wrapped twice.
		if (!Context2.IsStatic && ResolveType(Context2.DeclaringTypeToken, false).IsValueType)
		{
			array[0] = new ArrayHolder
			{
				Value = array[0]
			};
		}
		for (int j = 0; j < count; j++)
		{
			// By-ref parameters are boxed in an ArrayHolder so that stores through the reference
			// go to a shared holder instead of the slot value.
			if (descriptors[j].IsByRef)
			{
				array[j] = new ArrayHolder
				{
					Value = array[j]
				};
			}
		}
		return array;
	}

	private static void ExecuteSetFlag(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToIntPtr2(true);
	}

	private static void ExecuteNop(MethodInterpreter interpreter, StackValue operand)
	{
	}

	/// <summary>
	/// Pops the right value and then the left. It records the operand's UInt32 target as the next
	/// branch only when AreValuesEqual reports the two values as not equal. Otherwise execution
	/// falls through.
	/// </summary>
	private static void ExecuteBranchIfEqual(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		if (!AreValuesEqual(interpreter.PopValue(), right))
		{
			uint target = ((UInt32Value)operand).UInt32Value2;
			interpreter.SetBranchTarget(target);
		}
	}

	private static void RethrowException(Exception exception)
	{
		// ExceptionDispatchInfo rethrows the same exception object and keeps its original stack
		// trace, which a plain throw statement would reset.
		ExceptionDispatchInfo.Capture(exception).Throw();
	}

	/// <summary>
	/// Pops the top value and pushes whatever NegateValue2 returns for it, so the stack depth stays
	/// the same.
	/// </summary>
	private static void ExecuteDuplicate(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		interpreter.PushValue(interpreter.NegateValue2(value));
	}

	private StackValue PeekCurrentValue()
	{
		// A non-null CachedValue takes precedence over the top of the value stack. Peek on an
		// empty stack throws when no cached value is set.
		return CachedValue ?? ValueStack.Peek();
	}

	/// <summary>
	/// Turns the string into bytes with ByteEncoding, reads them through an XorStream keyed by
	/// GetFormatVersion, and returns the first Int64. Only the underlying MemoryStream is disposed
	/// afterwards.
	/// </summary>
	private long ReadSerializedValue(string encoded)
	{
		MemoryStream stream = new MemoryStream(ByteEncoding.GetBytes(encoded));
		ValueReader reader = new ValueReader(new XorStream(stream, GetFormatVersion()));
		long result = reader.ReadInt64();
		stream.Dispose();
		return result;
	}

	private static void ExecuteLoadLocal0(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadLocalVariable(0);
	}

	/// <summary>
	/// A cached invoker for this method and construction flag is used straight away. Without one,
	/// direct calls are counted per method under a lock. The first 50 calls go through
	/// InvokeOrConstruct, and the 51st (stored count 50) compiles an invoker.
	/// </summary>
	private static object InvokeMethod(MethodBase method, object target, object[] arguments, bool isConstruction)
	{
		CacheKey key = new CacheKey(method, isConstruction);
		CacheEntry entry = LookupSignatureEntry(key);
		if (entry == null)
		{
			Dictionary<MethodBase, int> dictionary = InvocationCounts;
			bool lockTaken = false;
			bool compile;
			try
			{
				Monitor.Enter(dictionary, ref lockTaken);
				InvocationCounts.TryGetValue(method, out var count);
				compile = count >= 50;
				if (!compile)
				{
					InvocationCounts[method] = count + 1;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(dictionary);
				}
			}
			// Some cases force compilation regardless of the count: an instance method called
			// without a target outside construction, a method with by-ref parameters, or a varargs
			// calling convention.
			compile = compile || (!isConstruction && target == null && !method.IsStatic && !method.IsConstructor) || HasByRefParameters(method) || (method.CallingConvention & CallingConventions.Any) == CallingConventions.VarArgs;
			if (!compile)
			{
				return InvokeOrConstruct(method, target, arguments);
			}
			entry = GetOrCreateDelegate(key);
			// After the invoker is cached, the method's counter is dropped because the cache
			// lookup now handles every later call.
			dictionary = InvocationCounts;
			lockTaken = false;
			try
			{
				Monitor.Enter(dictionary, ref lockTaken);
				InvocationCounts.Remove(method);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(dictionary);
				}
			}
		}
		return entry.Invoke(target, arguments);
	}

	private void SetBranchTarget(uint target)
	{
		PendingBranchTarget = target;
	}

	/// <summary>
	/// The reads must stay in this exact order, because each field is taken from the stream in the
	/// order it was written.
	/// </summary>
	private MethodHeader ReadMethodBody(ValueReader reader)
	{
		return new MethodHeader
		{
			Arguments = ReadValueArray(reader),
			Locals = ReadSlots(reader),
			EntryToken = reader.ReadInt32(),
			Options = reader.ReadByte(),
			DeclaringTypeToken = reader.ReadInt32(),
			HeaderValue = reader.ReadHeaderValue()
		};
	}

	/// <summary>
	/// With no control block left, the interpreter hands control to HandleException with
	/// InstanceTarget, but only if HasInstance is set. Otherwise it pops the innermost block,
	/// pushes that block's exception object if it has one (else calls ClearState), and branches to
	/// its ReturnOffset.
	/// </summary>
	private void PopControlBlock()
	{
		if (ControlStack.Count == 0)
		{
			if (HasInstance)
			{
				HandleException(InstanceTarget);
			}
			return;
		}
		ControlBlock block = ControlStack.Pop();
		if (block.ExceptionObject != null)
		{
			ObjectBox box = new ObjectBox();
			((StackValue)box).Value = block.ExceptionObject;
			PushValue(box);
		}
		else
		{
			ClearState();
		}
		SetBranchTarget(block.ReturnOffset);
	}

	private static void ExecuteEndScope(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.StoreLocal(1);
	}

	private void LoadLocalVariable(int index)
	{
		// Pushes the result of Clone on the pool entry rather than the entry itself, so later
		// changes to the pushed value are not made on the pooled object.
		PushValue(ConstantPool[index].Clone());
	}

	private static void ExecuteLoadCurrent(MethodInterpreter interpreter, StackValue operand)
	{
		// Reads either the cached value or the top of the stack without removing it, then pushes a
		// clone, leaving two entries where there was one.
		StackValue value = interpreter.PeekCurrentValue();
		interpreter.PushValue(value.Clone());
	}

	private static void ExecuteDiscardValue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecutePop();
	}

	private ArgumentDescriptor ReadTokenReference(ValueReader reader)
	{
		return new ArgumentDescriptor
		{
			TypeToken = reader.ReadInt32(),
			IsByRef = reader.ReadBoolean()
		};
	}

	private static void ExecuteCallVirtual(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushCompareUnsigned(false, false);
	}

	private static void ExecuteLoadField(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushIndex(((ByteValue)operand).ByteValue2);
	}

	/// <summary>
	/// Picks the shortest IL encoding available. Values from -1 to 8 have dedicated opcodes, other
	/// values from -128 to 127 use the one-byte Ldc_I4_S form, and anything else uses Ldc_I4 with
	/// four bytes. For example, 100 emits Ldc_I4_S and 200 emits Ldc_I4.
	/// </summary>
	private static void EmitInt32Constant(ILGenerator il, int value)
	{
		switch (value)
		{
		case -1:
			il.Emit(OpCodes.Ldc_I4_M1);
			break;
		case 0:
			il.Emit(OpCodes.Ldc_I4_0);
			break;
		case 1:
			il.Emit(OpCodes.Ldc_I4_1);
			break;
		case 2:
			il.Emit(OpCodes.Ldc_I4_2);
			break;
		case 3:
			il.Emit(OpCodes.Ldc_I4_3);
			break;
		case 4:
			il.Emit(OpCodes.Ldc_I4_4);
			break;
		case 5:
			il.Emit(OpCodes.Ldc_I4_5);
			break;
		case 6:
			il.Emit(OpCodes.Ldc_I4_6);
			break;
		case 7:
			il.Emit(OpCodes.Ldc_I4_7);
			break;
		case 8:
			il.Emit(OpCodes.Ldc_I4_8);
			break;
		default:
			if (value > -129 && value < 128)
			{
				il.Emit(OpCodes.Ldc_I4_S, (sbyte)value);
			}
			else
			{
				il.Emit(OpCodes.Ldc_I4, value);
			}
			break;
		}
	}

	private static void ExecuteConvertToInt16(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushTypeAddress(typeof(short));
	}

	/// <summary>
	/// Expects an Int32 region id on the stack and at least two frames, so that a previous frame
	/// remains to restore. The popped frame must match the id, and the using block disposes it even
	/// when a check throws.
	/// </summary>
	private static void ExecuteEndUsing(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		if (value.Kind != 1)
		{
			throw new InvalidOperationException();
		}
		int id = ((Int32Variant)value).Value;
		Stack<CallFrame> frames = interpreter.GetOrCreateFrames();
		if (frames.Count < 2)
		{
			throw new InvalidOperationException();
		}
		using (CallFrame frame = frames.Pop())
		{
			if (frame == null || frame.Region.Id != id)
			{
				throw new InvalidOperationException();
			}
			CallFrame previous = frames.Peek();
			// Restores the enclosing frame's state, moves ByteOffset past the region's Size bytes,
			// and passes the new offset to SetElapsedTicks.
			interpreter.ApplyState(previous);
			interpreter.ByteOffset += (uint)frame.Region.Size;
			interpreter.SetElapsedTicks(interpreter.ByteOffset);
		}
	}

	private static void ExecuteEndControl(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PopControlBlock();
	}

	private static void ExecuteConvertToSingle(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushTypeAddress(typeof(float));
	}

	/// <summary>
	/// Pops a value and pushes a DoubleValue that has been rounded through float. The source can be
	/// Int32 (Kind 1), double (Kind 8), Int64 (Kind 13) or an enum read as UInt64 (Kind 19). For
	/// example, a double of 0.1 comes back as 0.100000001490116. Any other Kind throws.
	/// </summary>
	private static void ExecuteConvertToFloat(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue value = interpreter.PopValue();
		int kind = value.Kind;
		if (kind <= 8)
		{
			switch (kind)
			{
			case 1:
				interpreter.PushValue(new DoubleValue
				{
					DoubleValue2 = (float)((Int32Variant)value).Value
				});
				return;
			case 8:
				interpreter.PushValue(new DoubleValue
				{
					DoubleValue2 = (float)((DoubleValue)value).DoubleValue2
				});
				return;
			}
		}
		else
		{
			switch (kind)
			{
			case 13:
				interpreter.PushValue(new DoubleValue
				{
					DoubleValue2 = (float)((Int64Box)value).Int64Value
				});
				return;
			case 19:
				interpreter.PushValue(new DoubleValue
				{
					DoubleValue2 = (float)Convert.ToUInt64(((EnumBox)value).EnumValue)
				});
				return;
			}
		}
		throw new InvalidOperationException();
	}

	private static void ExecuteConvertToDouble(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushTypeAddress(typeof(double));
	}

	private static void ExecuteDiscardTop(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ExecutePop();
	}

	private static void ExecuteCompareEqual(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushComparison(true, false);
	}

	/// <summary>
	/// Both ends are inclusive. With start 10 and length 5, the values 10 through 15 return true.
	/// </summary>
	private static bool IsInRange(uint value, uint start, uint length)
	{
		if (value >= start)
		{
			return value <= start + length;
		}
		return false;
	}

	private static void ExecuteUnsupported(MethodInterpreter interpreter, StackValue operand)
	{
		throw new NotSupportedException(StringTable.GetString(-1276473984));
	}

	private static void ExecuteLoadString(MethodInterpreter interpreter, StackValue operand)
	{
		int token = ((Int32Variant)operand).Value;
		string value = interpreter.ResolveStringToken(token);
		interpreter.PushValue(new StringValue
		{
			StringValue2 = value
		});
	}

	private void SkipOperand(ValueReader reader)
	{
	}

	/// <summary>
	/// Reads the operand for the given operand-type code and advances ByteOffset by the bytes
	/// consumed. Code 11 means no operand, so nothing is read. Any unknown code throws.
	/// </summary>
	private StackValue ReadOperand(ValueReader reader, byte operandType)
	{
		switch (operandType)
		{
		case 11:
			return null;
		case 0:
			ByteOffset++;
			return new SByteBox
			{
				SByteValue = reader.ReadSByte()
			};
		case 2:
		case 6:
			ByteOffset += 4u;
			return new Int32Variant(reader.ReadInt32());
		case 10:
			ByteOffset += 8u;
			return new Int64Box(reader.ReadInt64());
		case 3:
		case 7:
			ByteOffset++;
			return new ByteValue
			{
				ByteValue2 = reader.ReadByte()
			};
		case 5:
		case 12:
		{
			ByteOffset += 2u;
			UInt16Variant shortValue = new UInt16Variant();
			shortValue.Value = reader.ReadUInt16();
			return shortValue;
		}
		case 4:
			ByteOffset += 4u;
			return new SingleBox
			{
				SingleValue = reader.ReadSingle()
			};
		case 8:
			ByteOffset += 8u;
			return new DoubleValue
			{
				DoubleValue2 = reader.ReadDouble()
			};
		case 1:
			ByteOffset += 4u;
			return new UInt32Value
			{
				UInt32Value2 = reader.ReadUInt32()
			};
		case 9:
		{
			int count = reader.ReadInt32();
			Int32Variant[] array = new Int32Variant[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = new Int32Variant(reader.ReadInt32());
			}
			// The count field itself takes four bytes, so a table of 3 entries advances ByteOffset
			// by (3 + 1) * 4 = 16.
			ByteOffset += (uint)((count + 1) * 4);
			return new ArrayRef
			{
				ArrayValue = array
			};
		}
		default:
			throw new Exception(StringTable.GetString(-1276473626));
		}
	}

	private static void ExecuteCompareValues(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		StackValue left = interpreter.PopValue();
		interpreter.PushValue(new Int32Variant(IsLessThan(left, right) ? 1 : 0));
	}

	/// <summary>
	/// Subtracts left minus right with operand promotion. Int32 with Int32 stays Int32. Any mix
	/// with Int64 widens the Int32 side to Int64. Enums become Int64 when their underlying type is
	/// long or ulong, and Int32 otherwise, before the call recurses. Double is accepted only with
	/// double, and any other pairing throws.
	/// </summary>
	private static StackValue SubtractValues(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
	{
		if (left.Kind == 1)
		{
			if (right.Kind == 1)
			{
				int leftValue;
				int rightValue;
				int value;
				if (!unsigned)
				{
					leftValue = ((Int32Variant)left).Value;
					rightValue = ((Int32Variant)right).Value;
					value = ((!checkOverflow) ? (leftValue - rightValue) : checked(leftValue - rightValue));
				}
				else
				{
					// The unsigned path reinterprets the bits as uint. For example, 1 - 2 gives
					// 0xFFFFFFFF, pushed back as -1, or throws OverflowException when checking is
					// on.
					uint leftUnsigned = (uint)((Int32Variant)left).Value;
					uint rightUnsigned = (uint)((Int32Variant)right).Value;
					uint difference = ((!checkOverflow) ? (leftUnsigned - rightUnsigned) : checked(leftUnsigned - rightUnsigned));
					value = (int)difference;
				}
				return new Int32Variant(value);
			}
			if (right.Kind == 13)
			{
				return SubtractInt64(new Int64Box(((Int32Variant)left).Value), right, checkOverflow, unsigned);
			}
			if (right.Kind == 19)
			{
				Type underlyingType = Enum.GetUnderlyingType(right.Value.GetType());
				if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
				{
					return SubtractInt64(new Int64Box(((Int32Variant)left).Value), new Int64Box(Convert.ToInt64(right.Value)), checkOverflow, unsigned);
				}
				return SubtractValues(left, new Int32Variant(Convert.ToInt32(right.Value)), checkOverflow, unsigned);
			}
		}
		if (left.Kind == 13)
		{
			if (right.Kind == 13)
			{
				return SubtractInt64(left, right, checkOverflow, unsigned);
			}
			if (right.Kind == 1)
			{
				return SubtractInt64(left, new Int64Box(((Int32Variant)right).Value), checkOverflow, unsigned);
			}
			if (right.Kind == 19)
			{
				Type underlyingType2 = Enum.GetUnderlyingType(right.Value.GetType());
				if (underlyingType2 == typeof(long) || underlyingType2 == typeof(ulong))
				{
					return SubtractInt64(left, new Int64Box(Convert.ToInt64(right.Value)), checkOverflow, unsigned);
				}
				return SubtractValues(left, new Int32Variant(Convert.ToInt32(right.Value)), checkOverflow, unsigned);
			}
		}
		if (left.Kind == 8 && right.Kind == 8)
		{
			return new DoubleValue
			{
				DoubleValue2 = ((DoubleValue)left).DoubleValue2 - ((DoubleValue)right).DoubleValue2
			};
		}
		if (left.Kind == 19)
		{
			Type underlyingType3 = Enum.GetUnderlyingType(left.Value.GetType());
			if (underlyingType3 == typeof(long) || underlyingType3 == typeof(ulong))
			{
				return SubtractValues(new Int64Box(Convert.ToInt64(left.Value)), right, checkOverflow, unsigned);
			}
			return SubtractValues(new Int32Variant(Convert.ToInt32(left.Value)), right, checkOverflow, unsigned);
		}
		throw new InvalidOperationException();
	}

	private static StackValue SubtractInt64(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
	{
		if (!unsigned)
		{
			long leftValue = ((Int64Box)left).Int64Value;
			long rightValue = ((Int64Box)right).Int64Value;
			long difference = ((!checkOverflow) ? (leftValue - rightValue) : checked(leftValue - rightValue));
			return new Int64Box(difference);
		}
		// Reinterprets both values as ulong, so checked subtraction throws whenever right is
		// greater than left as unsigned numbers. The result is then cast back to long with its
		// bits unchanged.
		ulong leftUnsigned = (ulong)((Int64Box)left).Int64Value;
		ulong rightUnsigned = (ulong)((Int64Box)right).Int64Value;
		ulong unsignedDifference = ((!checkOverflow) ? (leftUnsigned - rightUnsigned) : checked(leftUnsigned - rightUnsigned));
		return new Int64Box((long)unsignedDifference);
	}

	private static void ExecuteSetLocalFlag(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.PushInt32(5);
	}

	private static void ExecuteLoadIndirect(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToInt16(false);
	}

	/// <summary>
	/// Checks the cache under its lock first. On a miss, it marks the method as in progress,
	/// waiting while another thread holds that mark. The mark is keyed by method alone, so
	/// constructor and plain-call builds of one method also wait on each other.
	/// </summary>
	private static CacheEntry GetOrCreateDelegate(CacheKey key)
	{
		Dictionary<CacheKey, CacheEntry> dictionary = CompiledDelegates;
		bool lockTaken = false;
		CacheEntry value;
		try
		{
			Monitor.Enter(dictionary, ref lockTaken);
			CompiledDelegates.TryGetValue(key, out value);
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(dictionary);
			}
		}
		if (value != null)
		{
			return value;
		}
		MethodBase method = key.Method;
		Dictionary<MethodBase, object> pending = InProgressCompilations;
		lockTaken = false;
		try
		{
			Monitor.Enter(pending, ref lockTaken);
			while (InProgressCompilations.ContainsKey(method))
			{
				Monitor.Wait(InProgressCompilations);
			}
			InProgressCompilations[method] = null;
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(pending);
			}
		}
		try
		{
			dictionary = CompiledDelegates;
			lockTaken = false;
			try
			{
				Monitor.Enter(dictionary, ref lockTaken);
				// The cache is read again after the mark is taken, because a thread that waited
				// may find that the previous holder already stored this key.
				CompiledDelegates.TryGetValue(key, out value);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(dictionary);
				}
			}
			if (value == null)
			{
				value = CreateInvoker(method, key.IsConstruction);
				dictionary = CompiledDelegates;
				lockTaken = false;
				try
				{
					Monitor.Enter(dictionary, ref lockTaken);
					CompiledDelegates[key] = value;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(dictionary);
					}
				}
			}
			return value;
		}
		finally
		{
			// Runs even if CreateInvoker throws. It clears the mark and wakes every waiting
			// thread, so no waiter blocks forever.
			pending = InProgressCompilations;
			lockTaken = false;
			try
			{
				Monitor.Enter(pending, ref lockTaken);
				InProgressCompilations.Remove(method);
				Monitor.PulseAll(InProgressCompilations);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(pending);
				}
			}
		}
	}

	private static void ExecuteLoadLocal2(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.LoadLocalVariable(2);
	}

	private static void ExecuteStoreLocal(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ApplyComparison(true, false);
	}

	/// <summary>
	/// Pops right and then left, and records the branch target when IsLessThan(left, right) is
	/// false.
	/// </summary>
	private static void ExecuteBranchIfNotEqual(MethodInterpreter interpreter, StackValue operand)
	{
		StackValue right = interpreter.PopValue();
		if (!IsLessThan(interpreter.PopValue(), right))
		{
			uint target = ((UInt32Value)operand).UInt32Value2;
			interpreter.SetBranchTarget(target);
		}
	}

	private static void ExecuteSetFlagTrue(MethodInterpreter interpreter, StackValue operand)
	{
		interpreter.ConvertToSByte(true);
	}
}
