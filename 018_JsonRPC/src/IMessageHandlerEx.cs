/*
 * Connects JSON-RPC calls to .NET methods. RegisterMethod wraps a delegate's method and target in
 * a MethodDescriptor and registers a closure that sends every call through HandleMethodCall. That
 * method takes one of three paths: metaData.Async runs the invoker on the thread pool, a Task
 * return is finished through a continuation, and anything else runs inline. In both deferred paths
 * the first JSON argument is an integer handler id, which becomes a delegate that later receives
 * the result or the exception. Because ClientConnection.Current is thread-static, both deferred
 * paths capture it and set it again on the thread that finishes the call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRPC
{
    /// <summary>
    /// Declares extensions used internally in JsonRPC.
    /// </summary>
    public static partial class IMessageHandlerEx
    {
        /// <summary>Handles a method call.</summary>
        /// <typeparam name="T">The type of the source object.</typeparam>
        /// <param name="that">Specifies a message handler.</param>
        /// <param name="invoker">Specifies the invocation delegate.</param>
        /// <param name="parameterInfos">Specifies the parameters to find.</param>
        /// <param name="source">Specifies an instance of the implementation of the interface that this method belongs to.</param>
        /// <param name="parameters">Specifies json parameters.</param>
        /// <param name="returnType">Specifies the return data type.</param>
        /// <param name="metaData">Gets any meta-data about the call.</param>
        /// <returns>Returns the result to return to the RPC client.</returns>
        public static JToken HandleMethodCall<T>(
            IMessageHandler that, Delegates.MethodCallInvokeDelegate invoker, ParameterInfo[] parameterInfos,
            T source, JToken[] parameters, Type returnType, RPCMethodCallMetaData metaData)
        {
            // Stays null on the async and Task paths. The immediate reply for those calls is built
            // from null, and the real result travels later through the handler delegate.
            object returnResult = null;

            // The Async flag from the call's metadata takes priority over the return type. A
            // Task-returning method marked Async runs through HandleAsyncMethodCall, and its Task
            // object itself becomes the result.
            if (metaData?.Async == true)
                HandleAsyncMethodCall(that, invoker, parameterInfos, source, parameters, returnType);
            else if (typeof(Task).IsAssignableFrom(returnType))
                HandleTaskMethodCall(that, invoker, parameterInfos, source, parameters, returnType);
            else
                returnResult = HandleNormalMethodCall(invoker, parameterInfos, source, parameters, that);

            // Uses the calling thread's ClientConnection.Current. On the deferred paths this runs
            // with a null result, and the real result gets the same treatment inside the deferred
            // code.
            that.MarkRpcInstanceUsage(returnResult, ClientConnection.Current);

            if (returnResult is IConnectionDependentResource connectionDependentResource)
                that.RegisterConnectionDependentResourceUsage(connectionDependentResource, ClientConnection.Current);

            return ObjectToJson.From(returnResult, that.Serializer, false);
        }

        private static object HandleNormalMethodCall<T>(Delegates.MethodCallInvokeDelegate invoker,
            ParameterInfo[] parameterInfos, T source,
            JToken[] parameters, IMessageHandler messageHandler)
        {
            // Conversion errors, such as too many arguments or a missing required one, surface
            // here as exceptions on the calling thread before the method runs.
            var convertedParameters = ConvertParameters(parameterInfos, parameters, messageHandler);
            return invoker(source, convertedParameters);
        }

        private static void HandleAsyncMethodCall<T>(IMessageHandler that, Delegates.MethodCallInvokeDelegate invoker, 
            ParameterInfo[] parameterInfos, T source, JToken[] parameters, Type returnType)
        {
            // The first token is the result-handler id. First() throws InvalidOperationException
            // when no arguments were sent at all.
            var resultHandler = parameters.First();

            // A method returning int gets TaskReturnEventHandler<int>. A void method gets
            // TaskReturnEventHandler<object>.
            var taskResultType = returnType != typeof(void) ? returnType : typeof(object);
            var taskResultHandlerType = typeof(TaskReturnEventHandler<>).MakeGenericType(taskResultType);

            // Built now on the calling thread, so MakeDelegate binds the handler to the caller's
            // ClientConnection.Current rather than the pool thread's.
            var parameterDelegate = (Delegate)HandleDelegateParameterType(that.Serializer, taskResultHandlerType, "TaskResultHandler", resultHandler);

            // The handler id is skipped so the remaining tokens line up with the method's own
            // parameters. Tokens [7, "a"] give handler 7 and a single argument "a".
            var convertedParameters = ConvertParameters(parameterInfos, parameters.Skip(1).ToArray(), that);

            // Captured before Task.Run because Current is thread-static, and the pool thread would
            // otherwise see its own value.
            var defaultContext = ClientConnection.Current;

            Task.Run(() => {
                // The pool thread's own values are saved here and restored in finally, so the
                // thread leaves with the values it had.
                var storedContext = ClientConnection.Current;
                var storedMessageHandler = ClientConnection.CurrentMessageHandler;

                ClientConnection.SetCurrent(defaultContext, that);

                try
                {
                    // Invoke the implementation method.
                    var returnResult = invoker(source, convertedParameters);

                    that.MarkRpcInstanceUsage(returnResult, ClientConnection.Current);

                    if (returnResult is IConnectionDependentResource connectionDependentResource)
                        that.RegisterConnectionDependentResourceUsage(connectionDependentResource, ClientConnection.Current);

                    // On success the handler receives (result, null). Registration above happens
                    // first, so the result is tracked before the client hears of it.
                    parameterDelegate.DynamicInvoke(returnResult, null);
                }
                catch(Exception ex)
                {
                    // On failure the handler receives (null, innermost exception).
                    // GetBaseException unwraps any chain of wrapping exceptions.
                    parameterDelegate.DynamicInvoke(null, ex.GetBaseException());
                }
                finally
                {
                    ClientConnection.SetCurrent(storedContext, storedMessageHandler);
                }
            });

        }

        /// <summary>
        /// Unlike the async path, the method itself runs synchronously on the calling thread. Only
        /// the wait for its Task and the reporting are deferred.
        /// </summary>
        private static void HandleTaskMethodCall<T>(IMessageHandler that, Delegates.MethodCallInvokeDelegate invoker, 
            ParameterInfo[] parameterInfos, T source,
            JToken[] parameters, Type returnType)
        {
            var resultHandler = parameters.First();

            // A plain Task uses object. Task<string> uses string, its first generic argument.
            var taskResultType = typeof(object);
            if (returnType.IsGenericType)
                taskResultType = returnType.GetGenericArguments().First();

            var taskResultHandlerType = typeof(TaskReturnEventHandler<>).MakeGenericType(taskResultType);

            var parameterDelegate = (Delegate)HandleDelegateParameterType(that.Serializer, taskResultHandlerType, "TaskResultHandler", resultHandler);

            var convertedParameters = ConvertParameters(parameterInfos, parameters.Skip(1).ToArray(), that);

            // Conversion and the invocation happen before any continuation exists, so exceptions
            // thrown here reach the caller of HandleMethodCall instead of the handler.
            var task = (Task)invoker(source, convertedParameters);

            // A null Task is reported at once as (default, default), the same as a finished plain
            // Task.
            if (task == null)
            {
                parameterDelegate.DynamicInvoke(default, default);
                return;
            }

            // Continuations may run on another thread, so the caller's connection is captured now.
            var defaultContext = ClientConnection.Current;

            // The continuation reports exactly one outcome, checked in this order: cancelled,
            // faulted, plain Task without a result, then the result value.
            task.ContinueWith(t =>
            {
                var storedContext = ClientConnection.Current;
                var storedMessageHandler = ClientConnection.CurrentMessageHandler;

                ClientConnection.SetCurrent(defaultContext, that);

                try
                {
                    // Cancellation is reported as a new OperationCanceledException rather than the
                    // exception the task carries.
                    if (t.IsCanceled)
                    {
                        parameterDelegate.DynamicInvoke(default, new OperationCanceledException());
                        return;
                    }

                    // t.Exception is an AggregateException, and GetBaseException unwraps it to the
                    // innermost exception before it is sent.
                    if (t.Exception != null)
                    {
                        parameterDelegate.DynamicInvoke(default, t.Exception.GetBaseException());
                        return;
                    }

                    if (!returnType.IsGenericType)
                    {
                        parameterDelegate.DynamicInvoke(default, default);
                        return;
                    }

                    object returnResult = null;
                    try
                    {
                        // Result is read by reflection because the generic argument is known only
                        // at run time. The task has already completed here, so the read does not
                        // block.
                        returnResult = task.GetType().GetProperty("Result").GetValue(task);
                    }
                    catch (Exception ex)
                    {
                        parameterDelegate.DynamicInvoke(default, ex.GetBaseException());
                        return;
                    }

                    that.MarkRpcInstanceUsage(returnResult, ClientConnection.Current);

                    if (returnResult is IConnectionDependentResource connectionDependentResource)
                        that.RegisterConnectionDependentResourceUsage(connectionDependentResource, ClientConnection.Current);

                    // Same success report as the async path: the result first, with no exception.
                    parameterDelegate.DynamicInvoke(returnResult, null);
                }
                finally
                {
                    ClientConnection.SetCurrent(storedContext, storedMessageHandler);
                }
            });

            // A task returned unstarted is started after the continuation is attached, so its
            // completion is still observed.
            if (task.Status == TaskStatus.Created)
                task.Start();
        }

        /// <summary>
        /// Maps tokens to parameters by position. More tokens than parameters throws, and any
        /// missing trailing parameters go to ConvertUnsetParameter. For a method (int a, int b =
        /// 5), tokens [1] become [1, 5].
        /// </summary>
        private static object[] ConvertParameters(ParameterInfo[] parameterInfos, JToken[] parameters, IMessageHandler messageHandler)
        {
            if (parameters.Length > parameterInfos.Length)
            {
                throw new ArgumentException(
                    $"Too many arguments specified. Method expected {parameterInfos.Length} but provided where {parameters.Length}.");
            }

            var convertedParameters = new object[parameterInfos.Length];

            for (var x = 0; x < parameterInfos.Length; x++)
            {
                if (x < parameters.Length)
                {
                    convertedParameters[x] = ConvertParameter(parameterInfos[x], parameters[x], messageHandler);
                }
                else
                {
                    convertedParameters[x] = ConvertUnsetParameter(parameterInfos[x]);
                }
            }

            return convertedParameters;
        }

        private static object ConvertParameter(ParameterInfo parameterInfo, JToken source, IMessageHandler messageHandler)
        {
            // Only a JSON null gets this shortcut. Any other token for a CancellationToken goes
            // through normal conversion.
            if (parameterInfo.ParameterType == typeof(CancellationToken) && source.Type == JTokenType.Null)
                return CancellationToken.None;

            // Delegate-typed parameters receive a delegate that calls back to the client instead
            // of a deserialized value.
            if (parameterInfo.ParameterType.IsSubclassOf(typeof(Delegate)))
            {
                return HandleDelegateParameterType(messageHandler.Serializer, parameterInfo, source);
            }

            return HandleNormalParameterType(messageHandler.Serializer, parameterInfo, source);
        }

        private static object ConvertUnsetParameter(ParameterInfo parameterInfo)
        {
            // An omitted params array becomes an empty array of its element type rather than null.
            if (Attribute.IsDefined(parameterInfo, typeof(ParamArrayAttribute)))
                return Array.CreateInstance(parameterInfo.ParameterType.GetElementType(), 0);

            if (parameterInfo.IsOptional)
            {
                try
                {
                    if (parameterInfo.ParameterType.IsValueType)
                    {
                        // An optional enum with no stored default takes the value at index 0 of
                        // Enum.GetValues. Otherwise the stored default, which may be the
                        // underlying number, is converted to the enum type.
                        if (parameterInfo.ParameterType.IsEnum)
                            return parameterInfo.DefaultValue == null
                                ? Enum.GetValues(parameterInfo.ParameterType).GetValue(0)
                                : Enum.ToObject(parameterInfo.ParameterType, parameterInfo.DefaultValue);

                        // An optional struct whose stored default is null, as with "= default",
                        // gets a fresh default instance.
                        if (parameterInfo.DefaultValue == null)
                            return Activator.CreateInstance(parameterInfo.ParameterType);
                    }

                    // Reference types, and structs with a real stored default, return DefaultValue
                    // directly. For "string s = null" this is null.
                    return parameterInfo.DefaultValue;
                }
                catch
                {
                    // If reading the default throws, an enum falls back to the index-0 value and
                    // any other type rethrows.
                    if (parameterInfo.ParameterType.IsEnum)
                        return Enum.GetValues(parameterInfo.ParameterType).GetValue(0);

                    throw;
                }
            }

            // A required parameter without a token is reported with that parameter's name.
            throw new ArgumentException($"Argument '{parameterInfo.Name}' is not specified.", parameterInfo.Name);
        }

        private static object HandleDelegateParameterType(JsonSerializer serializer, ParameterInfo parameterInfo, JToken source)
        {
            return HandleDelegateParameterType(serializer, parameterInfo.ParameterType, parameterInfo.Name, source);
        }

        /// <summary>
        /// A delegate argument arrives as an integer handler id. None, null or undefined gives a
        /// null delegate, and any other token type is rejected.
        /// </summary>
        private static object HandleDelegateParameterType(JsonSerializer serializer, Type parameterType, string parameterName, JToken source)
        {
            switch (source.Type)
            {
                case JTokenType.Integer:
                    try
                    {
                        return MakeDelegate(parameterType, (int)source, serializer);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new ArgumentException(ex.Message, parameterName);
                    }

                case JTokenType.None:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;

                default:
                    throw new ArgumentException("Parameter must be an integer.", parameterName);
            }
        }

        /// <summary>
        /// Reads the delegate's Invoke signature and picks the DelegateCaller.Call overload with
        /// that many generic parameters. A delegate taking (string, int) uses Call&lt;string,
        /// int&gt;.
        /// </summary>
        private static object MakeDelegate(Type delegateType, int handlerId, JsonSerializer serializer)
        {
            var mi = delegateType.GetMethod("Invoke");

            var eventParameters = mi.GetParameters().Select(p => p.ParameterType).ToArray();

            var method = typeof(Delegates.DelegateCaller).GetMethods()
                .FirstOrDefault(m => m.Name == nameof(Delegates.DelegateCaller.Call) && m.GetGenericArguments().Length == eventParameters.Length);

            if (method == null)
                throw new ArgumentOutOfRangeException($"Unable to create delegate for method with {eventParameters.Length} or more parameters. Please contact the developer responsible for this, thus he can enhance this.");

            // A delegate with no parameters can match a non-generic Call, which is used as is.
            var genericCall = method.IsGenericMethod ? method.MakeGenericMethod(eventParameters) : method;

            // Binds to the ClientConnection.Current of whichever thread builds the delegate,
            // together with the handler id and serializer.
            var caller = new Delegates.DelegateCaller(ClientConnection.Current, handlerId, serializer);

            // Binds the instance method to caller, so invoking the delegate runs caller.Call with
            // the delegate's arguments.
            return Delegate.CreateDelegate(delegateType, caller, genericCall);
        }

        /// <summary>
        /// Registers a method to the message handler.
        /// </summary>
        /// <typeparam name="TResult">Specifies the result type.</typeparam>
        /// <param name="that">Specifies the <see cref="IMessageHandler">message handler</see>.</param>
        /// <param name="callName">Specifies the name of the method.</param>
        /// <param name="method">Specifies the method to register as an RPC method.</param>
        public static void RegisterMethod<TResult>(this IMessageHandler that, string callName, Func<TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod{TResult}(IMessageHandler, string, Func{TResult})"/>
        public static void RegisterMethod<T0, TResult>(this IMessageHandler that, string callName, Func<T0, TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod{TResult}(IMessageHandler, string, Func{TResult})"/>
        public static void RegisterMethod<T0, T1, TResult>(this IMessageHandler that, string callName, Func<T0, T1, TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);
        
        /// <inheritdoc cref="RegisterMethod{TResult}(IMessageHandler, string, Func{TResult})"/>
        public static void RegisterMethod<T0, T1, T2, TResult>(this IMessageHandler that, string callName, Func<T0, T1, T2, TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod{TResult}(IMessageHandler, string, Func{TResult})"/>
        public static void RegisterMethod<T0, T1, T2, T3, TResult>(this IMessageHandler that, string callName, Func<T0, T1, T2, T3, TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod{TResult}(IMessageHandler, string, Func{TResult})"/>
        public static void RegisterMethod<T0, T1, T2, T3, T4, TResult>(this IMessageHandler that, string callName, Func<T0, T1, T2, T3, T4, TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);
        
        /// <inheritdoc cref="RegisterMethod{TResult}(IMessageHandler, string, Func{TResult})"/>
        public static void RegisterMethod<T0, T1, T2, T3, T4, T5, TResult>(this IMessageHandler that, string callName, Func<T0, T1, T2, T3, T4, T5, TResult> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <summary>
        /// Registers a method to the message handler.
        /// </summary>
        /// <param name="that">Specifies the <see cref="IMessageHandler">message handler</see>.</param>
        /// <param name="callName">Specifies the name of the method.</param>
        /// <param name="method">Specifies the method to register as an RPC method.</param>
        public static void RegisterMethod(this IMessageHandler that, string callName, Action method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod(IMessageHandler, string, Action)"/>
        public static void RegisterMethod<T0>(this IMessageHandler that, string callName, Action<T0> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod(IMessageHandler, string, Action)"/>
        public static void RegisterMethod<T0, T1>(this IMessageHandler that, string callName, Action<T0, T1> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod(IMessageHandler, string, Action)"/>
        public static void RegisterMethod<T0, T1, T2>(this IMessageHandler that, string callName, Action<T0, T1, T2> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod(IMessageHandler, string, Action)"/>
        public static void RegisterMethod<T0, T1, T2, T3>(this IMessageHandler that, string callName, Action<T0, T1, T2, T3> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod(IMessageHandler, string, Action)"/>
        public static void RegisterMethod<T0, T1, T2, T3, T4>(this IMessageHandler that, string callName, Action<T0, T1, T2, T3, T4> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <inheritdoc cref="RegisterMethod(IMessageHandler, string, Action)"/>
        public static void RegisterMethod<T0, T1, T2, T3, T4, T5>(this IMessageHandler that, string callName, Action<T0, T1, T2, T3, T4, T5> method) =>
            RegisterMethod(that, callName, method.GetMethodInfo(), method.Target);

        /// <summary>
        /// Common target of all the public overloads. The method's target object is null for static
        /// methods and is captured as the invocation source.
        /// </summary>
        private static void RegisterMethod(this IMessageHandler that, string callName, MethodInfo methodInfo, object source)
        {
            // The descriptor is built once at registration and reused by every call to this name.
            var methodDescriptor = new Reflection.MethodDescriptor(methodInfo);
            var parameterInfos = methodDescriptor.Parameters.Select(p => p.ParameterInfo).ToArray();

            // metaData is passed through per call, so RPCMethodCallMetaData.Async can switch a
            // single call onto the thread-pool path.
            that.RegisterMethod(
                callName,
                (parameters, metaData) => HandleMethodCall(that, methodDescriptor.Invoker, parameterInfos,
                        source, parameters, methodDescriptor.ReturnType, metaData));
        }
    }
}
