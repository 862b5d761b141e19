using System;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

internal sealed partial class MethodInterpreter {
    [DebuggerNonUserCode]
    private MethodBase ResolveCallTarget(int token, RecordHeader header) {
        bool lockTaken = false;
        try {
            Monitor.Enter(FieldCache, ref lockTaken);
            if (FieldCache.TryGetValue(token, out object cached)) {
                return (MethodBase)cached;
            }

            if (header.Tag == 0) {
                var resolvedMethod = Module.ResolveMethod(header.Length);
                FieldCache.Add(token, resolvedMethod);
                return resolvedMethod;
            }
            var frame = (FrameHeader)(object)header.Owner;
            if (frame.IsEncrypted) {
                return ResolveGenericMethod(frame);
            }
            var declaringType = ResolveType(frame.Parent.Length, false);
            var returnType = ResolveType(frame.Fallback.Length, true);
            var parameterTypes = new Type[frame.Children.Length];
            for (var i = 0; i < parameterTypes.Length; ++i) {
                parameterTypes[i] = ResolveType(frame.Children[i].Length, true);
            }
            var cacheable = !declaringType.IsGenericType;
            if (frame.Label == StringTable.aud(-1276473726)) {
                var constructor = declaringType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, CallingConventions.Any, parameterTypes, null) ?? throw new Exception();
                if (cacheable) {
                    FieldCache.Add(token, constructor);
                }

                return constructor;
            }
            var bindingAttr = GetMemberBindingFlags(frame.IsCompressed);
            MethodInfo method = null;
            try {
                method = declaringType.GetMethod(frame.Label, bindingAttr, null, CallingConventions.Any, parameterTypes, null);
            } catch (AmbiguousMatchException) {
                foreach (var candidate in declaringType.GetMethods(bindingAttr)) {
                    if (!(candidate.Name != frame.Label) && !(candidate.ReturnType != returnType)) {
                        var parameters = candidate.GetParameters();
                        if (parameters.Length == parameterTypes.Length) {
                            var mismatch = false;
                            for (var index = 0; index < parameterTypes.Length; ++index) {
                                if (!(parameters[index].ParameterType == parameterTypes[index])) {
                                    mismatch = true;
                                    break;
                                }
                            }

                            if (!mismatch) {
                                method = candidate;
                                break;
                            }
                        }
                    }
                }
            }
            if (method == null) {
                throw new Exception(string.Format(StringTable.aud(-1276473714), (object)declaringType.Name, (object)frame.Label));
            }

            if (cacheable) {
                FieldCache.Add(token, method);
            }

            return method;
        } finally {
            if (lockTaken) {
                Monitor.Exit(FieldCache);
            }
        }
    }

    private static void BranchIfTrue(MethodInterpreter interpreter, StackValue operand) {
        var value = interpreter.PopValue();
        var condition = false;
        switch (value.g) {
            case 0:
                condition = ((NativeIntBox)(object)value).NativeValue != IntPtr.Zero;
                break;
            case 1:
                condition = ((Int32Variant)(object)value).Value != 0;
                break;
            case 7:
                condition = ((ObjectBox)(object)value).Payload != null;
                break;
            case 13:
                condition = ((Int64Box)(object)value).Int64Value != 0L;
                break;
            case 19:
                condition = Convert.ToBoolean((object)((EnumBox)(object)value).EnumValue);
                break;
            case 20:
                condition = ((NativeUIntBox)(object)value).NativeValue != UIntPtr.Zero;
                break;
            default:
                condition = value.Q != null;
                break;
        }
        if (condition) {
            interpreter.SetBranchTarget(((UInt32Value)(object)operand).UInt32Value2);
        }
    }

    private object ResolveHandle(int token) {
        switch (BitMasks.HighByte(token)) {
            case 16777216:
            case 33554432:
            case 452984832:
                return Module.ModuleHandle.ResolveTypeHandle(token);
            case 67108864:
                return Module.ModuleHandle.ResolveFieldHandle(token);
            case 100663296:
            case 721420288:
                return Module.ModuleHandle.ResolveMethodHandle(token);
            case 167772160:
                try {
                    return Module.ModuleHandle.ResolveFieldHandle(token);
                } catch {
                    try {
                        return Module.ModuleHandle.ResolveMethodHandle(token);
                    } catch {
                        throw new InvalidOperationException();
                    }
                }
            default:
                throw new InvalidOperationException();
        }
    }

    private static void IsInstanceOf(MethodInterpreter interpreter, StackValue operand) {
        var typeToken = ((Int32Variant)(object)operand).Value;
        var type = interpreter.ResolveType(typeToken, true);
        var value = interpreter.PopValue();
        if (interpreter.IsInstanceCompatible(value, type)) {
            interpreter.PushValue(value);
        } else {
            interpreter.PushValue(new ObjectBox());
        }
    }

    private static Exception CreateTypeLoadException(string typeName, string detail) =>
        new TypeLoadException(
            BuildErrorMessage(StringTable.aud(-1276474091) + typeName + StringTable.aud(-1276474055),
                StringTable.aud(-1276474914) + detail + StringTable.aud(-1276474055)));

    private void InvokeMethodToken(IntPair pair) {
        var token = pair.SecondValue;
        var header = ResolveMethodBody(token);
        var methodBase = ResolveCallTarget(token, header);
        var flags = pair.Flags;
        var isVirtual = (flags & 1073741824) != 0;
        var code = flags & -1073741825;
        var savedMethodArguments = MethodTypeArguments;
        var savedTypeArguments = TypeArguments;
        try {
            MethodTypeArguments = methodBase is ConstructorInfo ? null : methodBase.GetGenericArguments();
            TypeArguments = methodBase.DeclaringType.GetGenericArguments();
            InvokeMethod(code, MethodTypeArguments, TypeArguments, isVirtual);
        } finally {
            MethodTypeArguments = savedMethodArguments;
            TypeArguments = savedTypeArguments;
        }
    }

    private ArgumentDescriptor[] ReadValueArray(ValueReader reader) {
        var descriptors = new ArgumentDescriptor[(int)reader.zg7IT321By0PKMq8()];
        for (var index = 0; index < descriptors.Length; ++index) {
            descriptors[index] = ReadTokenReference(reader);
        }

        return descriptors;
    }

    private static void ExecuteJump(MethodInterpreter interpreter, StackValue operand) {
        interpreter.StoreLocal(((UInt16Variant)(object)operand).Value);
    }

    private static void PushArgument(MethodInterpreter interpreter, StackValue operand) {
        interpreter.EnterBlock(operand);
    }

    private static bool AreValuesEqual(StackValue left, StackValue right) {
        var equal = false;
        switch (left.g) {
            case 0:
                if (right.g == 7 && right.Q == null)
                    equal = ((NativeIntBox)(object)left).NativeValue == IntPtr.Zero;
                else if (right.g == 1)
                    equal = ((NativeIntBox)(object)left).NativeValue == new IntPtr(((Int32Variant)(object)right).Value);
                else if (right.g == 13)
                    equal = ((NativeIntBox)(object)left).NativeValue == new IntPtr(((Int64Box)(object)right).Int64Value);
                else
                    equal = (IntPtr)((NativeIntBox)(object)left).NativeValue == ((NativeIntBox)(object)right).NativeValue;
                break;
            case 1:
                if (right.g == 19)
                    equal = ((Int32Variant)(object)left).Value == Convert.ToInt64((object)((EnumBox)(object)right).EnumValue);
                else if (right.g == 7 && right.Q == null)
                    equal = ((Int32Variant)(object)left).Value == 0;
                else
                    equal = ((Int32Variant)(object)left).Value == ((Int32Variant)(object)right).Value;
                break;
            case 2:
                var leftHolder = (ArrayHolder)(object)left;
                var rightHolder = (ArrayHolder)(object)right;
                equal = AreValuesEqual(leftHolder.Q, rightHolder.Q);
                break;
            case 7:
                equal = left.Q == right.Q;
                break;
            case 8:
                var leftDouble = ((DoubleValue)(object)left).DoubleValue2;
                var rightDouble = ((DoubleValue)(object)right).DoubleValue2;
                if (double.IsNaN(leftDouble) || double.IsNaN(rightDouble))
                    equal = false;
                else
                    equal = leftDouble.Equals(rightDouble);
                break;
            case 11:
            case 24:
                var leftTyped = (TypedValue)(object)left;
                var rightTyped = (TypedValue)(object)right;
                equal = leftTyped.IsSameLocation(rightTyped);
                break;
            case 13:
                if (right.g == 19)
                    equal = ((Int64Box)(object)left).Int64Value == Convert.ToInt64((object)((EnumBox)(object)right).EnumValue);
                else if (right.g == 7 && right.Q == null)
                    equal = ((Int64Box)(object)left).Int64Value == 0L;
                else
                    equal = ((Int64Box)(object)left).Int64Value == ((Int64Box)(object)right).Int64Value;
                break;
            case 18:
                var leftField = (FieldReference)(object)left;
                var rightField = (FieldReference)(object)right;
                equal = leftField.Q == rightField.Q && leftField.g == rightField.g;
                break;
            case 19:
                var leftEnum = (EnumBox)(object)left;
                if (right.g == 19)
                    equal = Convert.ToInt64((object)leftEnum.EnumValue) == Convert.ToInt64((object)((EnumBox)(object)right).EnumValue);
                else if (leftEnum.EnumValue == null)
                    equal = right.Q == null;
                else if (right.Q != null)
                    equal = Convert.ToInt64((object)leftEnum.EnumValue) == Convert.ToInt64(right.Q);
                break;
            case 20:
                if (right.g == 7 && right.Q == null)
                    equal = ((NativeUIntBox)(object)left).NativeValue == UIntPtr.Zero;
                else if (right.g == 1)
                    equal = ((NativeUIntBox)(object)left).NativeValue == new UIntPtr((uint)((Int32Variant)(object)right).Value);
                else if (right.g == 13)
                    equal = ((NativeUIntBox)(object)left).NativeValue == new UIntPtr((ulong)((Int64Box)(object)right).Int64Value);
                else
                    equal = (UIntPtr)((NativeUIntBox)(object)left).NativeValue == ((NativeUIntBox)(object)right).NativeValue;
                break;
            case 23:
                var leftDescriptor = (Descriptor)(object)left;
                var rightDescriptor = (Descriptor)(object)right;
                equal = leftDescriptor.Count == rightDescriptor.Count;
                break;
            case 25:
                if (right.g == 7 && right.Q == null)
                    equal = false;
                else
                    equal = ((StructBox)(object)left).Payload == ((StructBox)(object)right).Payload;
                break;
            default:
                equal = left.Q == right.Q;
                break;
        }

        return equal;
    }

    private static void NoOp(MethodInterpreter interpreter, StackValue operand) { }

    private static void EnterProtectedRegion(MethodInterpreter interpreter, StackValue operand) {
        interpreter.ApplyBinaryOperator(true);
    }

    private static string FormatMethodSignature(MethodBase method) {
        var declaringType = method.DeclaringType;
        var parameters = method.GetParameters();
        var parts = new string[parameters.Length];
        for (var index = 0; index < parameters.Length; ++index) {
            var parameterInfo = parameters[index];
            parts[index] = string.Format(StringTable.aud(-1276473814), (object)parameterInfo.ParameterType,
                (object)parameterInfo.Name);
        }

        var joined = string.Join(StringTable.aud(-1276473640), parts);
        return declaringType.FullName + StringTable.aud(-1276473663) + method.Name + StringTable.aud(-1276473655) + joined +
               StringTable.aud(-1276473615);
    }

    private long ComputeCurrentOffset() {
        return (long)this.ContentStream.Q.I + this.BaseOffset;
    }

    private static void DispatchStore(MethodInterpreter interpreter, StackValue operand) {
        interpreter.InvokeMethod(operand);
    }

    private static void ClearPendingFlag(MethodInterpreter interpreter, StackValue operand) {
        interpreter.ConvertTopToUInt32(false);
    }

    private static void PushConstant(MethodInterpreter interpreter, StackValue operand) {
        interpreter.PushValue(new ArrayHolder()
            {
                Q = interpreter.ConstantPool[(int)((ByteValue)(object)operand).ByteValue2]
            });
    }

    private void PushComparison(bool checkOverflow, bool unsigned) {
        var right = PopValue();
        var left = PopValue();
        PushValue(SubtractValues(left, right, checkOverflow, unsigned));
    }

    private void ResolveHandlers(object exception, uint target) {
        var hasException = exception != null;
        InstanceTarget = exception;
        if (hasException) {
            ControlStack.Clear();
        }

        HasInstance = hasException;
        if (!hasException) {
            ControlStack.Push(new ControlBlock(target));
        }

        var clauses = ExceptionClauses;
        for (var index = 0; index < clauses.Length; ++index) {
            var clause = clauses[index];
            if (IsInRange(BodyLength, clause.Flags, clause.Stamp)) {
                switch (clause.Depth) {
                    case 0:
                        if (hasException) {
                            var exceptionType = exception.GetType();
                            var catchType = ResolveType(clause.Size, true);
                            if (exceptionType == catchType || exceptionType.IsSubclassOf(catchType)) {
                                ControlStack.Push(new ControlBlock(clause.Mark, exception));
                                HasInstance = false;
                            }
                        }

                        continue;
                    case 1:
                        if (!hasException) continue;
                        ControlStack.Push(new ControlBlock(clause.Mark));
                        continue;
                    case 2:
                        if (!hasException && IsInRange(target, clause.Flags, clause.Stamp)) continue;
                        ControlStack.Push(new ControlBlock(clause.Mark));
                        continue;
                    case 4:
                        if (!hasException) continue;
                        ControlStack.Push(new ControlBlock(clause.Checksum, exception));
                        continue;
                    default:
                        continue;
                }
            }
        }

        this.PopControlBlock();
    }

    private static Exception CreateFieldAccessException(string typeName, string fieldName) =>
        new FieldAccessException(BuildErrorMessage(StringTable.aud(-1276474091) + typeName + StringTable.aud(-1276474055),
            StringTable.aud(-1276474079) + fieldName + StringTable.aud(-1276474055)));

    private MethodBase ResolveGenericMethod(FrameHeader frame) {
        var declaringType = this.ResolveType(frame.Parent.Length, false);
        RecordHeader[] extras;
        Type[] typeArguments;
        if ((extras = frame.Extras) == null) {
            typeArguments = null;
        } else {
            typeArguments = new Type[extras.Length];
            for (var index = 0; index < typeArguments.Length; ++index) {
                var extra = extras[index];
                if (extra != null)
                    typeArguments[index] = this.ResolveType(extra.Length, true);
            }
        }

        var bindingAttr = GetMemberBindingFlags(frame.IsCompressed);
        var members = declaringType.GetMember(frame.Label, MemberTypes.Method, bindingAttr);
        MethodInfo bestMatch = null;
        var bestScore = -1;
        foreach (MethodInfo candidate in members) {
            int score;
            if (this.MatchGenericSignature(candidate, frame, typeArguments, out score) && score > bestScore) {
                bestMatch = candidate;
                bestScore = score;
            }
        }

        if (bestMatch == null) {
            throw new Exception(string.Format(StringTable.aud(-1276473714), (object)declaringType.Name, (object)frame.Label));
        }

        return bestMatch.MakeGenericMethod(typeArguments);
    }

    private static void LoadStaticField(MethodInterpreter interpreter, StackValue operand) {
        var token = ((Int32Variant)(object)operand).Value;
        var field = interpreter.ResolveFieldCached(token);
        interpreter.PushValue(StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(field.GetValue(null), field.FieldType));
    }

    private static CacheEntry CreateInvoker(MethodBase method, bool useVirtualCall) {
        var owner = new DynamicMethod(string.Empty, TypeHelper.Q, new Type[2]
            {
                TypeHelper.Q,

                ObjectArrayType
            }, typeof(MethodInterpreter).Module, true);

        var ilGenerator = owner.GetILGenerator();
        var parameters = method.GetParameters();
        var parameterTypes = new Type[parameters.Length];
        var hasByRef = false;
        for (var index = 0; index < parameters.Length; ++index) {
            var type = parameters[index].ParameterType;
            if (type.IsByRef) {
                hasByRef = true;
                type = type.GetElementType();
            }

            parameterTypes[index] = type;
        }

        var locals = new LocalBuilder[parameterTypes.Length];
        if (locals.Length != 0) {
            owner.InitLocals = true;
        }

        for (var index = 0; index < parameterTypes.Length; ++index) {
            locals[index] = ilGenerator.DeclareLocal(parameterTypes[index]);
        }

        for (var index = 0; index < parameterTypes.Length; ++index) {
            ilGenerator.Emit(OpCodes.Ldarg_1);
            EmitInt32Constant(ilGenerator, index);
            ilGenerator.Emit(OpCodes.Ldelem_Ref);
            EmitUnboxOrCast(ilGenerator, parameterTypes[index]);
            ilGenerator.Emit(OpCodes.Stloc, locals[index]);
        }

        if (hasByRef) {
            ilGenerator.BeginExceptionBlock();
        }

        if (!method.IsStatic && !method.IsConstructor) {
            ilGenerator.Emit(OpCodes.Ldarg_0);
            var declaringType = method.DeclaringType;
            if (declaringType.IsValueType) {
                ilGenerator.Emit(OpCodes.Unbox, declaringType);
                useVirtualCall = false;
            } else {
                EmitCastIfNeeded(ilGenerator, declaringType);
            }
        }

        for (var index = 0; index < parameterTypes.Length; ++index) {
            if (parameters[index].ParameterType.IsByRef) {
                ilGenerator.Emit(OpCodes.Ldloca_S, locals[index]);
            } else {
                ilGenerator.Emit(OpCodes.Ldloc, locals[index]);
            }
        }

        if (method.IsConstructor) {
            ilGenerator.Emit(OpCodes.Newobj, (ConstructorInfo)method);
            EmitBoxIfValueType(ilGenerator, method.DeclaringType);
        } else {
            var methodInfo = (MethodInfo)method;
            if (useVirtualCall && !method.IsStatic)
                ilGenerator.EmitCall(OpCodes.Callvirt, methodInfo, null);
            else
                ilGenerator.EmitCall(OpCodes.Call, methodInfo, null);
            if (methodInfo.ReturnType == VoidType) {
                ilGenerator.Emit(OpCodes.Ldnull);
            } else {
                EmitBoxIfValueType(ilGenerator, methodInfo.ReturnType);
            }
        }

        if (hasByRef) {
            var result = ilGenerator.DeclareLocal(TypeHelper.Q);
            ilGenerator.Emit(OpCodes.Stloc, result);
            ilGenerator.BeginFinallyBlock();
            for (var index = 0; index < parameterTypes.Length; ++index) {
                if (parameters[index].ParameterType.IsByRef) {
                    ilGenerator.Emit(OpCodes.Ldarg_1);
                    EmitInt32Constant(ilGenerator, index);
                    ilGenerator.Emit(OpCodes.Ldloc, locals[index]);
                    if (locals[index].LocalType.IsValueType ||
                        TypeHelper.ZAQEUdwf6VjejXLfNDLulEgjPjyE7u(locals[index].LocalType).IsGenericParameter)
                        ilGenerator.Emit(OpCodes.Box, locals[index].LocalType);
                    ilGenerator.Emit(OpCodes.Stelem_Ref);
                }
            }

            ilGenerator.EndExceptionBlock();
            ilGenerator.Emit(OpCodes.Ldloc, result);
        }

        ilGenerator.Emit(OpCodes.Ret);
        return (CacheEntry)(object)owner.CreateDelegate(typeof(CacheEntry));
    }

    private static bool HasByRefParameters(MethodBase method) {
        foreach (var parameterInfo in method.GetParameters()) {
            if (parameterInfo.ParameterType.IsByRef) {
                return true;
            }
        }

        return false;
    }

    private static void ConvertToDouble2(MethodInterpreter interpreter, StackValue operand) {
        var value = interpreter.PopValue();
        double num;
        switch (value.g) {
            case 1:
                num = (double)(uint)((Int32Variant)(object)value).Value;
                break;
            case 13:
                num = (double)(ulong)((Int64Box)(object)value).Int64Value;
                break;
            case 19:
                num = (double)Convert.ToUInt64((object)((EnumBox)(object)value).EnumValue);
                break;
            default:
                throw new InvalidOperationException();
        }

        interpreter.PushValue(new DoubleValue()
            {
                DoubleValue2 = num
            });
    }

    private void PushCompareUnsigned(bool checkOverflow, bool unsigned) {
        var right = PopValue();
        var left = PopValue();
        PushValue(ComputeMultiply(left, right, checkOverflow, unsigned));
    }

    private static void ExecuteThrow(MethodInterpreter interpreter, StackValue operand) {
        var value = interpreter.PopValue();
        interpreter.HandleException(value.Q);
    }

    private static void BranchIfEqual2(MethodInterpreter interpreter, StackValue operand) {
        var right = interpreter.PopValue();
        if (LessThanValue(interpreter.PopValue(), right))
            interpreter.SetBranchTarget(((UInt32Value)(object)operand).UInt32Value2);
    }

    private static void SetStrictMode(MethodInterpreter interpreter, StackValue operand) {
        interpreter.DuplicateTopValue(true);
    }

    private void ConvertToUInt16(bool checkOverflow) {
        var value = this.PopValue();
        ushort num;
        switch (value.g) {
            case 0:
                if (IntPtr.Size == 4) {
                    if (checkOverflow)
                        num = checked ((ushort)(int)(IntPtr)((NativeIntBox)(object)value).NativeValue);
                    else
                        num = (ushort)(int)(IntPtr)((NativeIntBox)(object)value).NativeValue;
                } else if (checkOverflow)
                    num = checked ((ushort)(ulong)(long)(IntPtr)((NativeIntBox)(object)value).NativeValue);
                else
                    num = (ushort)(long)(IntPtr)((NativeIntBox)(object)value).NativeValue;
                break;
            case 1:
                if (checkOverflow)
                    num = checked ((ushort)(uint)((Int32Variant)(object)value).Value);
                else
                    num = (ushort)((Int32Variant)(object)value).Value;
                break;
            case 8:
                if (checkOverflow)
                    num = checked ((ushort)((DoubleValue)(object)value).DoubleValue2);
                else
                    num = (ushort)((DoubleValue)(object)value).DoubleValue2;
                break;
            case 13:
                if (checkOverflow)
                    num = checked ((ushort)(ulong)((Int64Box)(object)value).Int64Value);
                else
                    num = (ushort)((Int64Box)(object)value).Int64Value;
                break;
            case 19:
                if (checkOverflow)
                    num = checked ((ushort)Convert.ToUInt64((object)((EnumBox)(object)value).EnumValue));
                else
                    num = (ushort)Convert.ToUInt64((object)((EnumBox)(object)value).EnumValue);
                break;
            case 20:
                if (UIntPtr.Size == 4) {
                    if (checkOverflow)
                        num = checked ((ushort)(uint)(UIntPtr)((NativeUIntBox)(object)value).NativeValue);
                    else
                        num = (ushort)(uint)(UIntPtr)((NativeUIntBox)(object)value).NativeValue;
                } else if (checkOverflow)
                    num = checked ((ushort)(ulong)(UIntPtr)((NativeUIntBox)(object)value).NativeValue);
                else
                    num = (ushort)(ulong)(UIntPtr)((NativeUIntBox)(object)value).NativeValue;
                break;
            default:
                throw new InvalidOperationException();
        }

        PushValue(new Int32Variant((int)num));
    }

    private static void BranchIfNotLessThan(MethodInterpreter interpreter, StackValue operand) {
        var right = interpreter.PopValue();
        var left = interpreter.PopValue();
        var branch = left.g == 8 ? !IsGreaterThan(left, right) : !IsGreaterUnsigned(left, right);
        if (branch) {
            interpreter.SetBranchTarget(((UInt32Value)(object)operand).UInt32Value2);
        }
    }

    private static void PushCompareResult(MethodInterpreter interpreter, StackValue operand) {
        var right = interpreter.PopValue();
        var left = interpreter.PopValue();
        interpreter.PushValue(interpreter.ShiftLeftValue(left, right));
    }

    private void ClearState() {
        this.CachedValue = null;
        this.CurrentFrame = null;
        this.ValueStack.Clear();
    }

    private int GetFormatVersion() => 1240483601;

    private static void StoreField(MethodInterpreter interpreter, StackValue operand) {
        var token = ((Int32Variant)(object)operand).Value;
        var field = interpreter.ResolveFieldCached(token);
        var value = interpreter.PopValue();
        var target = interpreter.PopValue();
        var reference = (object)target as ManagedReference;
        var instance = reference != null ? interpreter.LoadOperand(reference).Q : target.Q;
        if (instance == null) {
            throw new NullReferenceException();
        }

        var converted = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(value.Q, field.FieldType);
        field.SetValue(instance, converted.Q);
        if (reference != null && instance != null && instance.GetType().IsValueType) {
            interpreter.StoreToTarget(reference, StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(instance, (Type)null));
        }
    }

    private static void FinishMethod(MethodInterpreter interpreter, StackValue operand) {
        interpreter.ExecutePop();
    }

    private void EnsureInitialized() {
        if (!Context.Q) {
            var context = Context;
            var lockTaken = false;
            try {
                Monitor.Enter(context, ref lockTaken);
                if (!Context.Q) {
                    DelegateCache = BuildHandlerMap(Context);
                    NoOp();
                    Context.Q = true;
                }
            } finally {
                if (lockTaken) {
                    Monitor.Exit(context);
                }
            }
        }

        if (DelegateCache != null) {
            return;
        }

        DelegateCache = BuildHandlerMap(Context);
    }

    private static void BranchIfLessThan(MethodInterpreter interpreter, StackValue operand) {
        var right = interpreter.PopValue();
        var left = interpreter.PopValue();
        var branch = left.g == 8 ? !IsGreaterUnsigned(left, right) : !IsGreaterThan(left, right);
        if (branch) {
            interpreter.SetBranchTarget(((UInt32Value)(object)operand).UInt32Value2);
        }
    }

    private static void StoreArrayElement3(MethodInterpreter interpreter, StackValue operand) {
        var value = interpreter.PopValue();
        var index = interpreter.PopInt64();
        var array = (Array)interpreter.PopValue().Q;
        var elementType = array.GetType().GetElementType();
        if (elementType == typeof(sbyte)) {
            var converted = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(value.Q, typeof(sbyte));
            ((sbyte[])(object)array)[index] = (sbyte)converted.Q;
        } else if (elementType == typeof(byte)) {
            var converted = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(value.Q, typeof(byte));
            ((byte[])(object)array)[index] = (byte)converted.Q;
        } else if (elementType == typeof(bool)) {
            var converted = StackValue.qxU8VzfHwWyhDdFfWUuWdk2Q(value.Q, typeof(bool));
            ((bool[])(object)array)[index] = (bool)converted.Q;
        } else if (elementType.IsEnum) {
            interpreter.StoreArrayElement(elementType, value.Q, index, array);
        } else {
            interpreter.StoreArrayElement(typeof(sbyte), value.Q, index, array);
        }
    }

    private static void PushEqualityResult(MethodInterpreter interpreter, StackValue operand) {
        var right = interpreter.PopValue();
        var left = interpreter.PopValue();
        interpreter.PushValue(new Int32Variant(!LessThanValue(left, right) ? 0 : 1));
    }

    private static void EmitCastIfNeeded(ILGenerator ilGenerator, Type type) {
        if (type == TypeHelper.Q) {
            return;
        }

        ilGenerator.Emit(OpCodes.Castclass, type);
    }

    private static void ExecuteCompareUnsigned(MethodInterpreter interpreter, StackValue operand) {
        interpreter.PushCompareWithFlag(false);
    }

    private static void ConvertToUInt64(MethodInterpreter interpreter, StackValue operand) {
        var value = interpreter.PopValue();
        ulong num;
        switch (value.g) {
            case 0:
                if (IntPtr.Size == 4) {
                    num = (ulong)(uint)(int)(IntPtr)((NativeIntBox)(object)value).NativeValue;
                    break;
                }

                num = (ulong)(long)(IntPtr)((NativeIntBox)(object)value).NativeValue;
                break;
            case 1:
                num = (ulong)(uint)((Int32Variant)(object)value).Value;
                break;
            case 8:
                num = checked ((ulong)((DoubleValue)(object)value).DoubleValue2);
                break;
            case 13:
                num = (ulong)((Int64Box)(object)value).Int64Value;
                break;
            case 19:
                num = Convert.ToUInt64((object)((EnumBox)(object)value).EnumValue);
                break;
            default:
                throw new InvalidOperationException();
        }

        interpreter.PushValue(new Int64Box((long)num));
    }

    private static void BranchIfValuesEqual(MethodInterpreter interpreter, StackValue operand) {
        var right = interpreter.PopValue();
        if (AreValuesEqual(interpreter.PopValue(), right))
            interpreter.SetBranchTarget(((UInt32Value)(object)operand).UInt32Value2);
    }

    private void PushCompareWithFlag(bool unsigned) {
        var right = PopValue();
        var left = PopValue();
        PushValue(RemainderValue(left, right, unsigned));
    }
}
