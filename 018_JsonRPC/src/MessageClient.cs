using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC.Exceptions;
using JsonRPC.Messages.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    public class MessageClient : IDisposable
    {
        private bool isDisposed = false;

        private readonly object syncRoot = new object();
        private readonly object disposeSyncRoot = new object();

        private readonly Dictionary<int, RegisteredCallback> registeredCallbacks = new Dictionary<int, RegisteredCallback>();
        private readonly Dictionary<string, ResponseAwaiter> responseAwaitPool = new Dictionary<string, ResponseAwaiter>();

        private readonly JsonSerializer serializer = JsonSerializerHelper.DefaultSerializer;

        /// <summary>
        /// Limits the number of event calls to 1 (as order of events are always maintained in
        /// the same order the server fired them).
        ///
        /// This way the event handler can be used asynchronously without having to worry too
        /// much about side-effects.
        /// </summary>
        private readonly SingleOrderedTaskProcessor eventCallTaskProcessor = new SingleOrderedTaskProcessor("MessageClient.eventCalls");
        private readonly LimitedTaskProcessor messageHandlerTaskProcessor = new LimitedTaskProcessor("MessageClient.messageHandler", int.MaxValue);

        private readonly Proxies.ProxyCache proxyCache = new Proxies.ProxyCache();

        /// <summary>
        /// Maintains weak references to pool the created RPC side cancellation token sources and allow releasing
        /// them when corresponding proxies are no longer referenced.
        /// </summary>
        private readonly ConditionalWeakTable<WaitHandle, FinalizerReporter<IImplicitRPCCancellationTokenSource>> cancellationTokenSourcePool = new ConditionalWeakTable<WaitHandle, FinalizerReporter<IImplicitRPCCancellationTokenSource>>();

        public bool AllowRequestProxies { get; set; } = true;

        /// <summary>
        /// When an <see cref="T:JsonRPC.Proxies.Proxy"/> is garbage collected
        /// from the local RPC client instance automatically tell server it can be
        /// unreferenced.
        /// </summary>
        public bool AutomaticallyHandleInstanceUnregistration { get; set; } = true;

        public MessageClient(IMessageClientConnector connector)
        {
            this.Connector = connector ?? throw new ArgumentNullException(nameof(connector), "A connector must be provided.");

            this.Connector.MessageReceived += Connector_MessageReceived;
            this.Connector.Disconnected += ConnectorClient_Disconnected;
            this.Connector.Connected += ConnectorClient_Connected;
        }

        /// <summary>
        /// Gets the connector's name as identifier.
        /// </summary>
        /// <value>The name.</value>
        public string Name => Connector.Name;

        /// <summary>
        /// Gets the connector used.
        /// </summary>
        /// <value>The connector.</value>
        public IMessageClientConnector Connector { get; }

        /// <summary>
        /// Determines whether started (connected) to the RPC server.
        /// </summary>
        public bool IsStarted => Connector.IsStarted;

        public virtual void Dispose()
        {
            lock (disposeSyncRoot)
            {
                if (isDisposed) return;
                isDisposed = true;
            }

            Connector.Dispose();
        }

        public event MessageClientWaitedTooLongForResponseEventHandler WaitedTooLongForResponse;
        public event MessageClientDisconnectedEventHandler Disconnected;

        /// <summary>
        /// Instance of RPC object no longer exists on the server.
        /// </summary>
        /// <param name="instanceId"></param>
        private void InstanceUnregistered(string instanceId)
        {
            FireInstanceUnregistered(instanceId);
        }

        /// <summary>
        /// Notify server that proxy instance is no longer referenced locally.
        /// </summary>
        public void FireInstanceUnregistered(string instanceId)
        {
            try
            {
                // This method call should not be synchronized with the event message
                // preceding it as it would cause a deadlock on the 'eventCalls' task processor
                Notify("__instanceUnregistered", instanceId);
            }
            catch { /* errors are inconsequential seeing as server tracking is a best effort */ }
        }

        private void EnsureConnected()
        {
            lock (disposeSyncRoot)
            {
                if (isDisposed)
                    throw new ObjectDisposedException(nameof(MessageClient));

                if (IsStarted || Start(10000, true))
                    return;

                throw new NotConnectedRPCException(new Error(Error.ErrorCode.Disconnected, $"Not connected to server '{Connector.Address}'."));
            }
        }

        /// <summary>
        /// Invokes a method on the server that does not return a value.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        public void Notify(string methodName, params object[] parameters)
        {
            EnsureConnected();

            var result = new JObject();
            result["method"] = methodName;
            result["params"] = GetParameters(parameters);

            Connector.SendMessage(result.ToString(Formatting.None));
        }

        /// <summary>
        /// Invokes a method on the server and waits until it responds before continuing.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        public T Request<T>(string methodName, params object[] parameters)
        {
            var result = Request(typeof(T), methodName, parameters);
            return ConvertRequestResult<T>(result);
        }

        /// <summary>
        /// Converts the provided JSON-RPC request result
        /// to the expected type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="result"></param>
        /// <returns></returns>
        private T ConvertRequestResult<T>(object result)
        {
            // hoping all result values can be null cast
            return (T)result;
        }

        /// <summary>
        /// Invokes a method on the server and waits until it responds before continuing without converting the value.
        /// </summary>
        /// <param name="returnType"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object Request(Type returnType, string methodName, params object[] parameters)
        {
            return RequestWithTimeout(returnType, methodName, timeout: null, cancellationToken: CancellationToken.None, parameters: parameters);
        }

        private object RequestWithTimeout(Type returnType, string methodName, TimeSpan? timeout, CancellationToken cancellationToken, params object[] parameters)
        {
            EnsureConnected();

            var id = MessageIdValue.Next.ToString();

            var result = new JObject();
            result["method"] = methodName;
            result["params"] = GetParameters(parameters);
            result["id"] = id;

            return ResponseAwaiter.WaitForRequestResult(this, returnType, result, timeout, cancellationToken);
        }

        /// <summary>
        /// Ensures a method is optimized for being called only ever returning void.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        public void Send(string methodName, params object[] parameters)
        {
            Request(typeof(void), methodName, parameters);
        }

        /// <summary>
        /// Registers a local method or action to be invoked when an event is
        /// triggered on the server.
        /// </summary>
        /// <param name="callback"></param>
        /// <returns>The callback handler ID needed to unregister the callback when wanted.</returns>
        public int RegisterCallback(Delegate callback, bool isOneTimeCallback)
        {
            return RegisterCallback(string.Empty, callback, isOneTimeCallback);
        }

        /// <summary>
        /// Registers a local method or action to be invoked when an event is
        /// triggered on the server.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="callback"></param>
        /// <returns>The callback handler ID needed to unregister the callback when wanted.</returns>
        public int RegisterCallback(string eventName, Delegate callback, bool isOneTimeCallback)
        {
            return RegisterCallback(eventName, callback, isOneTimeCallback, timeout: null, cancellationToken: CancellationToken.None);
        }

        private int RegisterCallback(string eventName, Delegate callback, bool isOneTimeCallback, TimeSpan? timeout, CancellationToken cancellationToken)
        {
            var handlerId = (int)RequestWithTimeout(typeof(int), eventName + ".__registerCallback", timeout, cancellationToken);

            lock (syncRoot)
            {
                var registeredCallback = new RegisteredCallback(handlerId, callback, isOneTimeCallback);
                registeredCallbacks.Add(handlerId, registeredCallback);
            }

            return handlerId;
        }

        /// <summary>
        /// Unregisters a registered callback method or action for an event triggered
        /// on the server.
        /// </summary>
        public void UnregisterCallback(int handlerId)
        {
            UnregisterCallback(string.Empty, handlerId);
        }

        /// <summary>
        /// Unregisters a registered callback method or action for an event triggered
        /// on the server.
        /// </summary>
        public void UnregisterCallback(string eventName, int handlerId)
        {
            lock (syncRoot)
            {
                registeredCallbacks.Remove(handlerId);
            }

            Send(eventName + ".__unregisterCallback", handlerId);
        }

        /// <summary>
        /// Unregisters a registered callback method or action for an event triggered
        /// on the server.
        /// </summary>
        /// <param name="callback"></param>
        public void UnregisterCallback(string eventName, Delegate callback)
        {
            var registeredCallback = default(KeyValuePair<int, RegisteredCallback>);

            lock (syncRoot)
            {
                registeredCallback = registeredCallbacks.FirstOrDefault(pair => pair.Value.Callback == callback);
            }

            if (registeredCallback.Value != null)
            {
                UnregisterCallback(eventName, registeredCallback.Key);
            }
        }

        /// <summary>
        /// Starts the client by connecting it to the server.
        /// </summary>
        /// <param name="timeOutInMilliseconds">The timeout in milliseconds.</param>
        /// <param name="failEarlyWhenNoServerExists">Whether client should fail early when determining that no server exists.</param>
        /// <exception cref="InvalidOperationException">Unable to start client.</exception>
        /// <exception cref="ObjectDisposedException">MessageClient</exception>
        public bool Start(int timeOutInMilliseconds, bool failEarlyWhenNoServerExists = false)
        {
            return Start(new MessageClientStartOptions()
            {
                Timeout = TimeSpan.FromMilliseconds(timeOutInMilliseconds),
                FailEarlyWhenNoServerExists = failEarlyWhenNoServerExists
            });
        }

        /// <summary>
        /// Starts the client by connecting it to the server.
        /// </summary>
        /// <param name="options"></param>
        /// <exception cref="InvalidOperationException">Unable to start client.</exception>
        /// <exception cref="ObjectDisposedException">MessageClient</exception>
        public bool Start(MessageClientStartOptions options = null)
        {
            options = options ?? new MessageClientStartOptions();

            var stopwatch = Stopwatch.StartNew();

            if (!Connector.Start(options))
                return false;

            CompleteStartup(options, stopwatch);

            return true;
        }

        /// <summary>
        /// Asynchronously starts the client by connecting it to the server.
        /// </summary>
        /// <param name="options"></param>
        /// <exception cref="InvalidOperationException">Unable to start client.</exception>
        /// <exception cref="ObjectDisposedException">MessageClient</exception>
        public async Task<bool> StartAsync(MessageClientStartOptions options = null)
        {
            options = options ?? new MessageClientStartOptions();

            var stopwatch = Stopwatch.StartNew();

            if (!await Connector.StartAsync(options).ConfigureAwait(continueOnCapturedContext: false))
                return false;

            CompleteStartup(options, stopwatch);

            return true;
        }

        private void CompleteStartup(MessageClientStartOptions options, Stopwatch elapsedStopwatch)
        {
            try
            {
                // If the startup transport did not enforce the caller cancellation, do not attempt the RPC
                // callback registration request while cancellation is already pending.
                options.CancellationToken.ThrowIfCancellationRequested();

                var remainingTimeout = options.Timeout - elapsedStopwatch.Elapsed;
                if (remainingTimeout.HasValue && remainingTimeout.Value <= TimeSpan.Zero)
                    throw new TimeoutException("RPC startup timed out before callback registration.");

                if (AutomaticallyHandleInstanceUnregistration)
                    RegisterCallback("__instanceUnregistered", new Action<string>(InstanceUnregistered), false, remainingTimeout, options.CancellationToken);
            }
            catch
            {
                Connector.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Handles the event call request.
        /// </summary>
        /// <param name="eventCallRequest">The event call request.</param>
        private void Handle(EventCallRequest eventCallRequest)
        {
            RegisteredCallback registeredCallback;

            var args = eventCallRequest.Params;
            var callbackHandlerId = (int)args[0];
            var eventArgs = (JArray)args[1];

            lock (syncRoot)
            {
                if (!registeredCallbacks.TryGetValue(callbackHandlerId, out registeredCallback))
                {
                    // No callback handler for this event call, just respond saying
                    // it has been called successfully (in case server is waiting on
                    // response to broadcast next event call)
                    RespondToCallEventRequest(eventCallRequest);
                    return;
                }

                if (registeredCallback.IsOneTimeCallback)
                {
                    registeredCallbacks.Remove(callbackHandlerId);
                }
            }

            if (registeredCallback.Callback.GetType() == typeof(UntransformedEventCallbackEventHandler))
            {
                ChainEventHandlerTask(() =>
                {
                    registeredCallback.Callback.DynamicInvoke(eventArgs);

                    // Only respond to event call request once the code has finished executing
                    RespondToCallEventRequest(eventCallRequest);
                }, Connector.CancellationToken);
            }
            else
            {
                var parameters = registeredCallback.Callback.Method.GetParameters();
                var delegateArguments = new object[parameters.Length];

                for (var i = 0; i < parameters.Length; i++)
                {
                    var eventParameter = eventArgs[i];
                    var parameterType = parameters[i].ParameterType;
                    if (Proxies.Proxy.TryGet(eventParameter, this, out var proxyObject, out var returnType))
                    {
                        delegateArguments[i] = proxyObject;
                    }
                    else
                    {
                        delegateArguments[i] = eventParameter.ToObject(parameterType, serializer);
                    }
                }

                ChainEventHandlerTask(() =>
                {
                    registeredCallback.Callback.DynamicInvoke(delegateArguments);

                    // Only respond to event call request once the code has finished executing
                    RespondToCallEventRequest(eventCallRequest);
                }, Connector.CancellationToken);
            }
        }

        /// <summary>
        /// Schedules the provided action to run after the event task has completed.
        /// </summary>
        /// <param name="onIdle"></param>
        public void CheckEventQueueIsIdle(Action onIdle)
        {
            ChainEventHandlerTask(() =>
            {
                ChainMessageHandlerTask(onIdle);
            });
        }

        private void ChainMessageHandlerTask(Action action, CancellationToken ct = default)
        {
            messageHandlerTaskProcessor.Enqueue(action, ct);
        }

        private void ChainEventHandlerTask(Action action, CancellationToken ct = default)
        {
            eventCallTaskProcessor.Enqueue(action, ct);
        }

        /// <summary>
        /// Gets a proxy object instance presenting the provided interface with functionality
        /// to execute method calls and use event triggers on a remote instance.
        /// </summary>
        /// <param name="instanceId">Specifies the remote instance to call the RPC methods on. If left unspecified the client's default remote instance will be used, which is generally what would be wanted.</param>
        /// <typeparam name="T">The RPC target instance interface.</typeparam>
        public T GetProxy<T>(string instanceId = null) where T : class
        {
            return proxyCache.Get<T>(this, instanceId);
        }

        private void ConnectorClient_Connected(IMessageClientConnector client)
        {
            Notify("__setConnectorClientName", Name);
        }

        private void ConnectorClient_Disconnected(IMessageClientConnector client)
        {
            Disconnected?.Invoke(this);

            lock (syncRoot)
            {
                registeredCallbacks.Clear();
            }
        }

        private void Connector_MessageReceived(IMessageClientConnector client, string messageJsonText)
        {
            if (!client.IsStarted)
                return; // message may have been dispatched and received after a disconnect occurred

            var message = ClientMessage.Parse(messageJsonText);

            if (message is EventCallRequest eventCallRequest)
            {
                Handle(eventCallRequest);
            }
            else if (message is MethodCallResponse response)
            {
                ChainMessageHandlerTask(() => Handle(response), Connector.CancellationToken);
            }
        }

        private JArray GetParameters(object[] parameters)
        {
            var parametersArray = new JArray();
            foreach (var parameter in parameters)
            {
                var param = parameter;
                if (param is CancellationToken cancellationToken)
                {
                    param = GetRPCCancellationTokenSource(cancellationToken);
                }

                parametersArray.Add(ObjectToJson.From(param, serializer, isClientCall: true));
            }

            return parametersArray;
        }

        private void Handle(MethodCallResponse response)
        {
            if (string.IsNullOrEmpty(response.Id))
                return;

            ResponseAwaiter responseAwaiter;

            lock (responseAwaitPool)
            {
                if (!responseAwaitPool.TryGetValue(response.Id, out responseAwaiter))
                {
                    // This typically happens on request cancellation or timeout, which are due to environmental factors
                    return;
                }

                responseAwaitPool.Remove(response.Id);
            }

            responseAwaiter.OnResponseReceived(response);
        }

        private void OnWaitedTooLongForResponse(JObject request)
        {
            WaitedTooLongForResponse?.Invoke(this, request);
        }

        private void RespondToCallEventRequest(EventCallRequest eventCallRequest)
        {
            if (!eventCallRequest.EventId.HasValue)
                return;

            var response = new JObject();
            response["eventId"] = eventCallRequest.EventId;

            Connector.SendMessage(response.ToString());
        }

        /// <summary>
        /// Creates <see cref="IImplicitRPCCancellationTokenSource"/> for the RPC side jobs that are gc-safe, only when the local proxy
        /// instance of the cancellation token source gets collected.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private IImplicitRPCCancellationTokenSource GetRPCCancellationTokenSource(CancellationToken cancellationToken)
        {
            if (cancellationToken == CancellationToken.None)
                return null;

            IImplicitRPCCancellationTokenSource implicitCancellationToken;

            lock (cancellationTokenSourcePool)
            {
                if (cancellationTokenSourcePool.TryGetValue(cancellationToken.WaitHandle, out var reporter))
                {
                    return reporter.Data;
                }

                implicitCancellationToken = this.Request<IImplicitRPCCancellationTokenSource>("__createCancellationTokenSource");

                // When RPC side has finished processing the call, remove from pool.
                // Note: This requires the hydrated cancellation token sources to be disposed of.
                implicitCancellationToken.Destroyed += _ =>
                {
                    lock (syncRoot)
                    {
                        cancellationTokenSourcePool.Remove(cancellationToken.WaitHandle);
                    }
                };

                // When CancellationToken associated with implicitCancellationToken is signalled to
                // cancel, signal has been passed to RPC instance.
                cancellationToken.Register(implicitCancellationToken.Cancel);

                reporter = new FinalizerReporter<IImplicitRPCCancellationTokenSource>(implicitCancellationToken);

                // When local RPC instance is no longer live, cancel the RPC side cancellation token source.
                reporter.Finalized += _ =>
                {
                    if (isDisposed)
                        return; // do not attempt cancel, can block for 10 seconds + more so leave cancellation to server lifetime.

                    try
                    {
                        implicitCancellationToken.Cancel();
                    }
                    catch
                    { }
                };

                cancellationTokenSourcePool.Add(cancellationToken.WaitHandle, reporter);
            }

            return implicitCancellationToken;
        }

        private static readonly IdIntValue MessageIdValue = new IdIntValue(0);

        private class RegisteredCallback
        {
            public readonly Delegate Callback;

            public int HandlerId;
            public readonly bool IsOneTimeCallback;

            public RegisteredCallback(int handlerId, Delegate callback, bool isOneTimeCallback)
            {
                HandlerId = handlerId;
                Callback = callback;
                IsOneTimeCallback = isOneTimeCallback;
            }
        }

        /// <summary>
        /// Awaits and passes a response for a request.
        /// </summary>
        private class ResponseAwaiter
        {
            private readonly MessageClient owner;
            private readonly Type returnType;
            private readonly JObject request;

            private MethodCallResponse response;
            private ManualResetEventSlim waitEvent;

            public static object WaitForRequestResult(MessageClient messageClient, Type returnType, JObject request, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            {
                var awaiter = new ResponseAwaiter(messageClient, returnType, request);
                return awaiter.WaitForResult(timeout, cancellationToken);
            }

            private readonly object syncRoot = new object();

            private ResponseAwaiter(MessageClient owner, Type returnType, JObject request)
            {
                this.owner = owner;
                this.returnType = returnType;
                this.request = request;
                if (returnType != null) waitEvent = new ManualResetEventSlim(false);

                lock (syncRoot)
                {
                    owner.Disconnected += OnMessageClientDisconnected;

                    if (!owner.IsStarted)
                    {
                        OnMessageClientDisconnected(owner);
                        return;
                    }

                    lock (owner.responseAwaitPool)
                    {
                        try
                        {
                            owner.Connector.SendMessage(request.ToString(Formatting.None));
                            owner.responseAwaitPool.Add(request["id"].Value<string>(), this);
                        }
                        catch
                        {
                            owner.Disconnected -= OnMessageClientDisconnected;
                            waitEvent?.Dispose();
                            waitEvent = null;
                            throw;
                        }
                    }
                }
            }

            public void OnResponseReceived(MethodCallResponse incomingResponse)
            {
                lock (syncRoot)
                {
                    if (response != null)
                        return;
                    response = incomingResponse;
                    owner.Disconnected -= OnMessageClientDisconnected;

                    // Disposal of wait event is based on waiting code path finishing (WaitForRequestResult calls WaitForResult
                    // which is responsible for disposing of wait event after it completes). This ensures exceptions are
                    // evaluated and handled synchronously whether disposal happens earlier (the code path here) or later.
                    waitEvent?.Set();
                }
            }

            private object EvaluateResponse()
            {
                lock (syncRoot)
                {
                    if (response == null)
                    {
                        return null;
                    }

                    if (response.Error != null)
                    {
                        throw response.Error.ToException();
                    }

                    if (returnType == typeof(void))
                    {
                        return null;
                    }

                    if (response.Result == null)
                    {
                        return null;
                    }

                    try
                    {
                        if (owner.AllowRequestProxies && Proxies.Proxy.TryGet(response.Result, owner, out var result))
                        {
                            return result;
                        }

                        return response.Result.ToObject(returnType, owner.serializer);
                    }
                    catch (Exception e)
                    {
                        var error = new Error(Error.ErrorCode.InternalError, $"Unable to convert JSON result to target type {returnType.FullName}: {e.Message}");
                        throw error.ToException();
                    }
                }
            }

            private void OnMessageClientDisconnected(MessageClient client)
            {
                OnResponseReceived(MethodCallResponse.Create(null, new Error(Error.ErrorCode.Disconnected, "RPC MessageClient has been disconnected.")));
            }

            private object WaitForResult(TimeSpan? timeout, CancellationToken cancellationToken)
            {
                try
                {
                    if (timeout.HasValue || cancellationToken.CanBeCanceled)
                    {
                        var requestedTimeout = timeout.HasValue && timeout.Value < TimeSpan.FromSeconds(60)
                            ? timeout.Value
                            : TimeSpan.FromSeconds(60);

                        if (waitEvent?.Wait(TimeSpan.FromMilliseconds(Math.Min(int.MaxValue, Math.Max(0, requestedTimeout.TotalMilliseconds))), cancellationToken) != true)
                            throw new RequestTimeoutRPCException(new Error(Error.ErrorCode.InternalError, "RPC startup callback registration timed out."));
                    }
                    else
                    {
                        if (waitEvent?.Wait(10000) != true)
                        {
                            owner.OnWaitedTooLongForResponse(request);
                        }

                        if (waitEvent?.Wait(50000) != true)
                            throw new RequestTimeoutRPCException(new Error(Error.ErrorCode.InternalError, "Request timed out."));
                    }

                    return EvaluateResponse();
                }
                finally
                {
                    // This is responsible for garbage collecting the associated wait event.
                    // It is important that response awaiters are garbage collected properly to ensure the thread pool
                    // handling responses does not get clogged up by them.

                    lock (syncRoot)
                    {
                        owner.Disconnected -= OnMessageClientDisconnected;
                        waitEvent?.Dispose();
                        waitEvent = null;
                    }

                    lock (owner.responseAwaitPool)
                    {
                        owner.responseAwaitPool.Remove(request["id"].Value<string>());
                    }
                }
            }
        }
    }
}
