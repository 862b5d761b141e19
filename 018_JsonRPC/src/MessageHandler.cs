/*
 * Parses incoming text messages from a client connection and dispatches method-call requests
 * either to standalone handlers registered by name or to members of registered instances found by
 * instance id. Handle runs each message on a pool task with the caller set as the current
 * connection, then routes the request by its method type to a method call, an event or callback
 * registration, or an unregistration. Instances, lazy singleton loaders, events and callbacks live
 * in shared collections guarded by concurrent dictionaries, a reader-writer lock and a plain lock.
 * Failures become error responses and are also reported through the per-handler and static error
 * events.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRPC {
    public class MessageHandler : IMessageHandler {
        /// <summary>
        /// Pairs a factory action with the singleton instance id it should produce; an entry stays
        /// in lazyLoaders until running it actually leaves an instance registered under that id.
        /// </summary>
        private class LazyLoader {
            public Action Loader;
            public string SingletonInstanceId;
        }

        /// <summary>
        /// Each thread sees its own value: HandleRequest sets it to this handler while a request
        /// runs on that thread and resets it to null in its finally block.
        /// </summary>
        [System.ThreadStatic]
        public static MessageHandler Current;

        /// <summary>
        /// An instance which tracks all registered IConnnectionDependendResources
        /// </summary>
        private readonly ConnectionDependentResourceManager connectionDependentResourceManager =
            new ConnectionDependentResourceManager();
        /// <summary>
        /// Recursion is allowed so a thread already holding this lock, for example inside a running
        /// loader, can take it again without a LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim lazyLoaderLock = new ReaderWriterLockSlim(
            LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Read and changed only under lazyLoaderLock.
        /// </summary>
        private readonly List<LazyLoader> lazyLoaders = new List<LazyLoader>();
        /// <summary>
        /// A plain list, so every access is done under syncRoot.
        /// </summary>
        private readonly List<JsonRPC.Delegates.RegisterableEvent.RegisteredEventCaller> registeredCallbacks =
            new List<JsonRPC.Delegates.RegisterableEvent.RegisteredEventCaller>();
        /// <summary>
        /// Keyed by event name; TryAdd makes the first registration for a name win and ignores
        /// later ones.
        /// </summary>
        private readonly ConcurrentDictionary<string, JsonRPC.Delegates.RegisterableEvent> registeredEventHandlers =
            new ConcurrentDictionary<string, JsonRPC.Delegates.RegisterableEvent>();
        /// <summary>
        /// Keyed by the id RPCTypeInfo.GetInstanceId returns; entries are removed only when a
        /// descriptor reports UnregisteringCompleted.
        /// </summary>
        private readonly ConcurrentDictionary<string, MessageCapableInstanceDescriptor> registeredInstances =
            new ConcurrentDictionary<string, MessageCapableInstanceDescriptor>();
        /// <summary>
        /// Keyed by method name; as with events, the first registration for a name wins.
        /// </summary>
        private readonly ConcurrentDictionary<string, HandleMethodCallDelegate> registeredMethodHandlers =
            new ConcurrentDictionary<string, HandleMethodCallDelegate>();
        /// <summary>
        /// Guards registeredCallbacks and the Add/Remove calls on event data during register and
        /// unregister requests.
        /// </summary>
        private readonly object syncRoot = new object();
        public JsonSerializer Serializer { get; }

        public MessageHandler() {
            Serializer = JsonSerializerHelper.CreateNew(null);
            // The converter gets a reference to this handler, so serialization through Serializer
            // can use it.
            Serializer.Converters.Add(new JsonRPC.Converters.RPCTypeConverter(this));
            // Runs in the constructor, so these built-in names are taken before any user
            // registration; a later RegisterMethod with the same name is silently ignored by
            // TryAdd.
            RegisterDefaultInternalHandlers();
        }

        /// <summary>
        /// Registers methods which are provided by default
        /// </summary>
        private void RegisterDefaultInternalHandlers() {
            // Relies on ClientConnection.Current, which Handle sets to the calling connection for
            // the duration of the request.
            this.RegisterMethod("__getClientConnectionId", _ => ClientConnection.Current.Id);
            this.RegisterMethod("__setConnectorClientName", args => {
                ClientConnection.Current.Name = args[0].Value<string>();
                return null;
            });
            // Looks up type info by the type name in args[0] and returns null when no type info is
            // known under that name.
            this.RegisterMethod("__getJSTypeDescriptor", args => {
                JsonRPC.Reflection.RPCTypeInfo ti = JsonRPC.Reflection.RPCTypeInfoDatabase.Get(args[0].Value<string>());
                if (ti != null)
                    return JToken.FromObject(ti, Serializer);
                return null;
            });
            // Drops the calling connection's usage of the instance; an unknown instance id is
            // ignored and the result is null.
            this.RegisterMethod("__instanceUnregistered", args => {
                string instanceId = args[0].Value<string>();
                if (registeredInstances.TryGetValue(instanceId, out MessageCapableInstanceDescriptor mcid))
                    mcid.RemoveUsage(ClientConnection.Current);

                return null;
            });
            // Each call creates and returns a new cancellation token source.
            this.RegisterMethod("__createCancellationTokenSource", args =>
                ObjectToJson.From(new ImplicitRPCCancellationTokenSource(), Serializer, false));
            this.RegisterMethod("__fetchCachableData", args => {
                string instanceId = args[0].Value<string>();
                if (registeredInstances.TryGetValue(instanceId, out MessageCapableInstanceDescriptor mcid)) {
                    // The second argument selects the form: an array such as ["a","b"] fetches
                    // only those named caches, while a boolean such as true is passed on as the
                    // full-data flag.
                    if (args[1].Type == JTokenType.Array) {
                        string[] cacheNames = args[1].Values<string>().ToArray();
                        return ObjectToJson.From(mcid.RPCTypeInfo.FetchCachableData(mcid.Instance, cacheNames),
                            Serializer, false);
                    } else {
                        bool isFullData = args[1].Value<bool>();

                        return ObjectToJson.From(mcid.RPCTypeInfo.FetchCachableData(mcid.Instance, isFullData),
                            Serializer, false);
                    }
                }
                // An unknown instance id yields a null result rather than an error.
                return null;
            });
            // Exposes this handler's InstanceUnregistered event to clients; it shares the name of
            // the method above, which does not clash because events and methods are kept in
            // separate dictionaries.
            this.RegisterEvent<MessageHandler>("__instanceUnregistered", this,
                this.GetType().GetEvent(nameof(this.InstanceUnregistered)));
        }

        /// <summary>
        /// Raised for this handler only, while GlobalError below is static and raised for errors
        /// from every handler.
        /// </summary>
        public event MessageHandlerErrorEventHandler Error;
        public static event MessageHandlerErrorEventHandler GlobalError;
        public event MessageHandlerInstanceUnregisteredEventHandler InstanceUnregistered;
        /// <summary>
        /// Raised by the 5-second watchdog in HandleRequest; GlobalRequestTakesTooLong is its
        /// static counterpart.
        /// </summary>
        public event MessageHandlerRequestTakesTooLongEventHandler RequestTakesTooLong;
        public static event MessageHandlerRequestTakesTooLongEventHandler GlobalRequestTakesTooLong;
        public event MessageHandlerRequestReceivedEventHandler RequestReceived;
        public event MessageHandlerResponseReadyEventHandler ResponseReady;
        public event MessageHandlerEventResponseReceivedEventHandler EventResponseReceived;

        /// <summary>
        /// Returns the registered object itself, or null when the id is unknown.
        /// </summary>
        public object FindRegisteredInstance(string instanceId) {
            if (this.registeredInstances.TryGetValue(instanceId, out MessageCapableInstanceDescriptor descriptor))
                return descriptor.Instance;

            return null;
        }

        /// <summary>
        /// Registers a resource that depends on a client connection
        /// </summary>
        /// <param name="resource">The resource to register</param>
        /// <param name="clientConnection">The connection the resource should be valid for. Omit to use the current connection</param>
        public void RegisterConnectionDependentResourceUsage(IConnectionDependentResource resource, ClientConnection clientConnection) {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));
            // Falls back from the explicit connection to the thread's current one and throws only
            // when both are null.
            clientConnection = clientConnection ?? ClientConnection.Current ?? throw new ArgumentNullException(nameof(clientConnection));

            this.connectionDependentResourceManager.AddResource(resource, clientConnection);
        }

        public void FireInstanceUnregistered(string instanceId) {
            // Raises the event on a pool task, so the caller does not wait for subscribers and
            // their exceptions do not reach it.
            Task.Run(() => InstanceUnregistered?.Invoke(instanceId));
        }

        /// <summary>
        /// Returns false for a null instance or a type without RPC data; an instance not yet known
        /// is registered on demand before its usage is added.
        /// </summary>
        public bool MarkRpcInstanceUsage(object instance, ClientConnection clientConnection) {
            clientConnection = clientConnection ?? ClientConnection.Current;
            if (clientConnection is null)
                throw new ArgumentNullException(nameof(clientConnection));

            if (instance is null)
                return false;

            JsonRPC.Reflection.RPCTypeInfo ti = JsonRPC.Reflection.RPCTypeInfoDatabase.Get(instance.GetType());
            if (ti is null)
                return false;

            string id = ti.GetInstanceId(instance);
            if (!registeredInstances.TryGetValue(id, out MessageCapableInstanceDescriptor mcid)) {
                // Try to register this instance first
                this.RegisterInstance(instance);
                // Re-reading after RegisterInstance also covers another thread having added the
                // same id first, since TryAdd then keeps that thread's descriptor.
                if (!registeredInstances.TryGetValue(id, out mcid))
                    return false;
            }

            return mcid.AddUsage(clientConnection);
        }

        /// <summary>
        /// source must not be null, as GetType is called on it directly; a type without RPC data
        /// throws NoRPCDataFoundException.
        /// </summary>
        public void RegisterInstance(object source) {
            Type instanceType = source.GetType();

            JsonRPC.Reflection.RPCTypeInfo ti = JsonRPC.Reflection.RPCTypeInfoDatabase.Get(instanceType);
            if (ti is null)
                throw new JsonRPC.Exceptions.NoRPCDataFoundException(instanceType);

            var descriptor = new MessageCapableInstanceDescriptor(this, ti, source);
            // Subscribed before the descriptor is stored, so the descriptor can remove its own
            // entry from registeredInstances once unregistering completes.
            descriptor.UnregisteringCompleted += Descriptor_UnregisteringCompleted;

            string id = ti.GetInstanceId(source);
            // For a duplicate id TryAdd fails, the existing descriptor is kept, and
            // OnRegisteredToMessageHandler is not called for the new source.
            if (registeredInstances.TryAdd(id, descriptor))
                if (source is IRPCLifeTimeAwareInstance ia)
                    ia.OnRegisteredToMessageHandler(this);
        }

        private void Descriptor_UnregisteringCompleted(MessageCapableInstanceDescriptor descriptor) {
            registeredInstances.TryRemove(descriptor.InstanceId, out MessageCapableInstanceDescriptor _);
        }

        /// <summary>
        /// Returns silently for a null source, a non-RPC type or an id that is not registered.
        /// </summary>
        public void UnregisterInstance(object source) {
            if (source is null)
                return;

            JsonRPC.Reflection.RPCTypeInfo ti = JsonRPC.Reflection.RPCTypeInfoDatabase.Get(source.GetType());
            if (ti is null)
                return;

            string id = ti.GetInstanceId(source);
            if (!registeredInstances.TryGetValue(id, out MessageCapableInstanceDescriptor descriptor))
                return;

            // Only starts unregistering; the dictionary entry is removed later in
            // Descriptor_UnregisteringCompleted, and the event is raised on a pool task.
            descriptor.OnUnregistering();
            FireInstanceUnregistered(id);
        }

        public void RegisterEvent<T>(string eventName, T instance, EventInfo eventInfo) {
            var eventData =
                new Delegates.RegisterableEvent(this, instance, eventInfo, eventName, this.OnErrorWhileHandlingEvent);
            this.registeredEventHandlers.TryAdd(eventName, eventData);
        }

        public void RegisterMethod(string method, HandleMethodCallDelegateSimple handler) {
            // Adapts the simple handler by dropping the method metadata argument.
            this.RegisterMethod(method, (p, meta) => handler(p));
        }

        public void RegisterMethod(string method, HandleMethodCallDelegate handler) {
            this.registeredMethodHandlers.TryAdd(method, handler);
        }

        public void UnregisterEvent(string eventName) {
            // Disposes the event data only when an entry was actually removed.
            if (this.registeredEventHandlers.TryRemove(eventName, out Delegates.RegisterableEvent eventData))
                eventData.Dispose();
        }

        public void UnregisterMethod(string method) {
            this.registeredMethodHandlers.TryRemove(method, out HandleMethodCallDelegate handler);
        }

        /// <summary>
        /// Registers a singleton instance of a type which is only instantiated when needed.
        /// </summary>
        /// <param name="rpcType">You can provide a different type to be used for instance registration. For example T is not a RPCExposedType and rpcType is a RPCExposedType </param>
        public void RegisterLazyInstance<T>(Func<T> onLoad, Type rpcType = null) {
            // rpcType, when given, replaces typeof(T) for the type-info lookup; a type without RPC
            // data throws.
            JsonRPC.Reflection.RPCTypeInfo ti =
            JsonRPC.Reflection.RPCTypeInfoDatabase.Get(rpcType ?? typeof(T)) ??
                throw new InvalidOperationException("Unable to register non RPC type (" + typeof(T).FullName +
            ") as lazy loadable type.");
            // Element types are rejected, so only singleton types can be lazily loaded.
            if (ti.IsElement)
                throw new InvalidOperationException("Unable to register non singleton RPC type (" + typeof(T).FullName +
            ")as lazy loadable type.");

            this.lazyLoaderLock.EnterWriteLock();
            this.lazyLoaders.Add(new LazyLoader {
                Loader = () => {
                    T instance = onLoad();
                    if (instance != null) {
                        // registers event and methodhandlers etc. pp.                             
                        this.RegisterInstance(instance);
                    }
                },
                SingletonInstanceId = ti.InstanceIdPrefix
            });
            this.lazyLoaderLock.ExitWriteLock();
        }

        /// <summary>
        /// Asynchronously handles a request from a client or a request to a client
        /// </summary>
        public Task<Messages.Client.MethodCallResponse> Handle(ClientConnection caller,
                                                                    string message) {
            // Each message is processed on a thread-pool task, so Handle returns at once with a
            // task for the response.
            return Task.Run(() => {
                // The previous current connection and handler are saved and restored in finally
                // because pool threads are reused across messages.
                var oldClientConnection = ClientConnection.Current;
                var oldMessageHandler = ClientConnection.CurrentMessageHandler;
                ClientConnection.SetCurrent(caller, this);

                // Ensures RemoveWorkItem runs only when AddWorkItem was called, that is, only for
                // method-call requests.
                var workItemAdded = false;
                try {
                    Messages.Server.ServerMessage msg = null;
                    try {
                        msg = Messages.Server.ServerMessage.Parse(message);
                    } catch (Exception ex) {
                        OnRequestGeneratedError(new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.ParseError, ex), message, string.Empty);
                        return null;
                    }

                    // Only method-call requests produce a response; the connection counts them as
                    // work items while they run.
                    if (msg is Messages.Server.MethodCallRequest mcr) {
                        caller.AddWorkItem();
                        workItemAdded = true;
                        var methodResponse = this.HandleRequest(caller, mcr);
                        if (methodResponse != null) {
                            this.ResponseReady?.Invoke(methodResponse);
                        }
                        return methodResponse;
                    } else if (msg is Messages.Server.EventResponse er) {
                        // Event responses are forwarded to subscribers and get no reply.
                        this.EventResponseReceived?.Invoke(er);
                    }
                    return null;
                } finally {
                    if (workItemAdded)
                        caller.RemoveWorkItem();
                    ClientConnection.SetCurrent(oldClientConnection, oldMessageHandler);
                }
            });
        }

        private Messages.Client.MethodCallResponse HandleRequest(ClientConnection caller, Messages.Server.MethodCallRequest request) {
            try {
                // Parsing the method name happens inside try, so a malformed name ends up as an
                // InvalidRequest error response.
                var method = new RPCMethodName(request.Method);

                this.RequestReceived?.Invoke(request);
                caller.CurrentActionDescription = request.Method;
                MessageHandler.Current = this;

                // Runs before the target is resolved so a lazily loaded singleton is already
                // registered when GetCallInstance looks it up.
                this.PerformLazyLoadWhenNeeded(method);

                return this.HandleRequest(caller, request, method);
            } catch (JsonRPC.Exceptions.MessageHandlerInstanceNotFoundException ihex) {
                return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InstanceDoesNotExist, ihex), request);
            } catch (JsonRPC.Exceptions.MessageHandlerMethodNotFoundException mhex) {
                return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.MethodNotFound, mhex), request);
            } catch (Exception ex) {
                return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidRequest, ex), request);
            } finally {
                caller.CurrentActionDescription = string.Empty;
                MessageHandler.Current = null;
            }
        }

        /// <summary>
        /// Maps exceptions from the handler to error responses; ArgumentNullException and
        /// ArgumentOutOfRangeException derive from ArgumentException, so they must be caught before
        /// it.
        /// </summary>
        private Messages.Client.MethodCallResponse CallMethodHandler(Messages.Server.MethodCallRequest request,
                                                                     HandleMethodCallDelegate methodHandler, IRPCMethodName rpcMethod) {
            try {
                JToken result = methodHandler(request.Params, rpcMethod.MetaData);
                return Messages.Client.MethodCallResponse.Create(request.Id, result);
            } catch (ArgumentNullException nex) {
                // The message names the parameter when known, for example "Argument 'count' for
                // method 'Foo' was null:" followed by the exception text.
                if (string.IsNullOrEmpty(nex.ParamName))
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, "An argument for method '" + request.Method + "' was null:\n" + nex.Message), request);
                else
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, "Argument '" + nex.ParamName + "' for method '" + request.Method + "' was null:\n" + nex.Message), request);
            } catch (ArgumentOutOfRangeException orex) {
                if (string.IsNullOrEmpty(orex.ParamName))
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, "An argument for method '" + request.Method + "' was out of range: " + orex.Message), request);
                else
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, "Argument '" + orex.ParamName + "' for method '" + request.Method + "' was out of range:\n" + orex.Message), request);
            } catch (ArgumentException aex) {
                if (string.IsNullOrEmpty(aex.ParamName))
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, "An argument for method '" + request.Method + "' was invalid:\n" + aex.Message), request);
                else
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, "Argument '" + aex.ParamName + "' for method '" + request.Method + "' was invalid:\n" + aex.Message), request);
            } catch (Exception ex) {
                // A NotImplementedException, thrown directly or wrapped one level deep, is
                // reported as MethodNotFound with its message used as the method text.
                if (ex is NotImplementedException || ex.InnerException is NotImplementedException) {
                    var methodNotFoundException = ex as NotImplementedException ?? ex.InnerException as NotImplementedException;
                    return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.MethodNotFound, "Method '" + methodNotFoundException.Message + "' not found."), request);
                }
                return this.GenerateErrorResponse(request.Id, new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InternalError, ex), request);
            }
        }

        /// <summary>
        /// A known instance supplies its own event data; otherwise the lookup tries the member name
        /// and, when the request names an instance, the raw name without the type-specific part.
        /// </summary>
        private void GetEventCallTarget(IRPCMethodName method, Messages.Server.MethodCallRequest request, out Delegates.RegisterableEvent eventData) {
            MessageCapableInstanceDescriptor instance = this.GetCallInstance(method);
            if (instance != null)
                eventData = instance?.GetEventData(method.MemberName, this.OnErrorWhileHandlingEvent);
            else {
                this.registeredEventHandlers.TryGetValue(method.MemberName, out eventData);
                if (eventData == null && method.HasInstanceId) {
                    this.registeredEventHandlers.TryGetValue(method.RawWithoutTypeSpecific, out eventData);
                }
            }
            if (eventData != null) return;
            var stackTrace = string.IsNullOrEmpty(request?.StackTrace) ? string.Empty : "\n" + request.StackTrace;
            // A missing instance is tolerated for unregister requests: the method returns with
            // null eventData, which HandleUnregisterEventCall treats as nothing to remove.
            if (method.HasInstanceId && instance == null) {
                if (method.Type != RPCMethodType.UnregisterCallback && method.Type != RPCMethodType.UnregisterEvent)
                    throw new JsonRPC.Exceptions.MessageHandlerInstanceNotFoundException($"The instance '{method.InstanceId}' needed for {method.Type} '{method.MemberName}' does not exist.{stackTrace}");
            } else if (method.HasInstanceId) {
                throw new JsonRPC.Exceptions.MessageHandlerMethodNotFoundException($"{method.Type} '{method.MemberName}' for instance '{method.InstanceId}' not found.{stackTrace}");
            } else {
                throw new JsonRPC.Exceptions.MessageHandlerMethodNotFoundException($"{method.Type} '{method.MemberName}' not found.{stackTrace}");
            }
        }

        /// <summary>
        /// Errors raised while events are delivered are only reported through the error events,
        /// since there is no request to answer.
        /// </summary>
        private void OnErrorWhileHandlingEvent(string error) {
            var evtError = new Messages.Client.Error(JsonRPC.Messages.Client.Error.ErrorCode.InternalError, error);
            this.Error?.Invoke(evtError, string.Empty, string.Empty);
            GlobalError?.Invoke(evtError, string.Empty, string.Empty);
        }

        /// <summary>
        /// Picks the setter, getter or method handler by request type; unlike GetEventCallTarget, a
        /// missing instance always throws here.
        /// </summary>
        private void GetMethodCallTarget(IRPCMethodName method, Messages.Server.MethodCallRequest request, out HandleMethodCallDelegate methodHandler) {
            MessageCapableInstanceDescriptor instance = this.GetCallInstance(method);
            if (instance != null)
                switch (method.Type) {
                    case RPCMethodType.Setter:
                        methodHandler = instance.GetPropertySetHandler(method.MemberName);
                        break;
                    case RPCMethodType.Getter:
                        methodHandler = instance.GetPropertyGetHandler(method.MemberName);
                        break;
                    case RPCMethodType.Normal:
                    default:
                        methodHandler = instance.GetMethodHandler(method.MemberName);
                        break;
                }
            else {
                this.registeredMethodHandlers.TryGetValue(method.MemberName, out methodHandler);
                if (methodHandler == null && method.HasInstanceId) {
                    this.registeredMethodHandlers.TryGetValue(method.RawWithoutTypeSpecific, out methodHandler);
                }
            }

            if (methodHandler != null) return;
            var stackTrace = string.IsNullOrEmpty(request?.StackTrace) ? string.Empty : "\n" + request.StackTrace;
            if (method.HasInstanceId && instance == null) {
                throw new JsonRPC.Exceptions.MessageHandlerInstanceNotFoundException($"The instance '{method.InstanceId}' needed for {method.Type} '{method.MemberName}' does not exist.{stackTrace}");
            } else if (method.HasInstanceId) {
                throw new JsonRPC.Exceptions.MessageHandlerMethodNotFoundException($"{method.Type} '{method.MemberName}' for instance '{method.InstanceId}' not found.{stackTrace}");
            } else {
                throw new JsonRPC.Exceptions.MessageHandlerMethodNotFoundException($"{method.Type} '{method.MemberName}' not found.{stackTrace}");
            }
        }

        /// <summary>
        /// Returns null both when the name has no instance id and when that id is not registered.
        /// </summary>
        private MessageCapableInstanceDescriptor GetCallInstance(IRPCMethodName method) {
            if (!method.HasInstanceId)
                return null;

            this.registeredInstances.TryGetValue(method.InstanceId, out MessageCapableInstanceDescriptor descriptor);
            return descriptor;
        }

        /// <summary>
        /// Allocates a handler id, wraps the caller in a RegisteredEventCaller, binds a delegate of
        /// the event's handler type to it, and stores it; the id is returned so the client can
        /// unregister later.
        /// </summary>
        private Messages.Client.MethodCallResponse HandleRegisterEventOrCallbackCall(ClientConnection caller, Messages.Server.MethodCallRequest request, IRPCMethodName method) {
            var isCallback = method.Type == RPCMethodType.RegisterCallback;

            int handlerId = Delegates.RegisterableEvent.HandlerIdValue.Next;
            Delegates.RegisterableEvent eventData = null;
            if (!isCallback) {
                this.GetEventCallTarget(method, request, out eventData);
            }

            var registeredEvent = new JsonRPC.Delegates.RegisterableEvent.RegisteredEventCaller(handlerId, caller, eventData, Serializer);
            // Event data without EventInfo gets no delegate, but the caller is still added below.
            if (isCallback || eventData.EventInfo != null) {
                // Create a delegate to handle this event

                Type handlerType = isCallback
                            ? typeof(CallbackEventHandler)
                            : eventData.EventInfo.EventHandlerType;

                MethodInfo invokeMethod = handlerType.GetMethod("Invoke");
                // For CallbackEventHandler this yields one parameter type, JArray, which selects a
                // Call overload with one generic argument that becomes Call<JArray>.
                Type[] eventParameters = invokeMethod.GetParameters().Select(p => p.ParameterType).ToArray();
                // NOTE: found it is not possible to directly access generic method, that is why we use MakeGenericMethod here.
                MethodInfo callMethod = typeof(JsonRPC.Delegates.RegisterableEvent.RegisteredEventCaller).GetMethods().FirstOrDefault(m => m.Name == nameof(Delegates.RegisterableEvent.RegisteredEventCaller.Call) && m.GetGenericArguments().Length == eventParameters.Length);
                // Throws when no Call overload has exactly as many generic arguments as the
                // handler has parameters.
                if (callMethod == null) {
                    throw new InvalidOperationException($"Unable to create delegate for method with {eventParameters.Length} or more parameters. Please contact the developer responsible for this, thus he can enhance this.");
                }
                // With zero parameters a non-generic Call matches, since it has no generic
                // arguments, and is used as is.
                MethodInfo generictCallMethod = callMethod.IsGenericMethod ? callMethod.MakeGenericMethod(eventParameters) : callMethod;
                // The delegate is bound to registeredEvent, so raising the event invokes Call on
                // that caller instance.
                registeredEvent.Delegate = Delegate.CreateDelegate(handlerType, registeredEvent, generictCallMethod);
            }

            lock (syncRoot) {
                if (isCallback) {
                    this.registeredCallbacks.Add(registeredEvent);
                } else {
                    eventData.Add(registeredEvent, registeredEvent.Delegate);
                }
            }

            return Messages.Client.MethodCallResponse.Create(request.Id, handlerId);
        }

        private Messages.Client.MethodCallResponse HandleUnregisterEventCall(ClientConnection caller, Messages.Server.MethodCallRequest request, IRPCMethodName method) {
            this.GetEventCallTarget(method, request, out Delegates.RegisterableEvent eventData);
            // The first parameter is the handler id; a value that cannot be cast to int throws and
            // ends up as InvalidRequest in the outer HandleRequest.
            int handlerId = (int)request.Params[0];
            lock (syncRoot) {
                eventData?.Remove(handlerId);
            }
            return Messages.Client.MethodCallResponse.Create(request.Id, null);
        }

        /// <summary>
        /// Delegate type used for client callbacks: all arguments arrive as a single JArray.
        /// </summary>
        private delegate void CallbackEventHandler(JArray parameters);

        /// <summary>
        /// An unknown handler id is not an error; only the first caller with a matching id is
        /// removed and the result is null.
        /// </summary>
        private Messages.Client.MethodCallResponse HandleUnregisterCallbackCall(ClientConnection caller, int handlerId, string id, Messages.Server.MethodCallRequest request) {
            lock (syncRoot) {
                JsonRPC.Delegates.RegisterableEvent.RegisteredEventCaller rec = this.registeredCallbacks.FirstOrDefault(h => h.HandlerId == handlerId);
                if (rec != null)
                    this.registeredCallbacks.Remove(rec);
            }
            return Messages.Client.MethodCallResponse.Create(id, null);
        }

        private Messages.Client.MethodCallResponse HandleMethodCall(ClientConnection caller, Messages.Server.MethodCallRequest request, IRPCMethodName rpcMethod) {
            this.GetMethodCallTarget(rpcMethod, request, out HandleMethodCallDelegate methodHandler);
            return this.CallMethodHandler(request, methodHandler, rpcMethod);
        }

        /// <summary>
        /// A 5-second watchdog runs alongside the request. If the request finishes in 2 seconds,
        /// finally cancels the token, the continuation sees IsCanceled and only disposes. If it
        /// takes 7 seconds, the slow-request events fire at 5 seconds and cts is disposed and set
        /// to null, so finally skips Cancel.
        /// </summary>
        private Messages.Client.MethodCallResponse HandleRequest(ClientConnection caller, Messages.Server.MethodCallRequest request, IRPCMethodName rpcMethod) {
            object requestSyncRoot = new object();
            var cts = new CancellationTokenSource();

            Task.Delay(TimeSpan.FromSeconds(5), cts.Token).ContinueWith(t => {
                if (!t.IsCanceled) {
                    RequestTakesTooLong?.Invoke(request);
                    GlobalRequestTakesTooLong?.Invoke(request);
                }
                // The lambda captures the cts variable itself, so setting it to null under
                // requestSyncRoot keeps finally from cancelling a disposed source.
                lock (requestSyncRoot) {
                    cts.Dispose();
                    cts = null;
                }
            });

            try {
                switch (rpcMethod.Type) {
                    case RPCMethodType.RegisterEvent:
                    case RPCMethodType.RegisterCallback: // fall through on purpose
                        return this.HandleRegisterEventOrCallbackCall(caller, request, rpcMethod);
                    case RPCMethodType.UnregisterEvent: {
                            return this.HandleUnregisterEventCall(caller, request, rpcMethod);
                        }
                    case RPCMethodType.UnregisterCallback: {
                            // Callback unregistration reads the handler id directly from the first
                            // parameter and bypasses event-target resolution.
                            return this.HandleUnregisterCallbackCall(caller, (int)request.Params[0], request.Id, request);
                        }

                    case RPCMethodType.Normal: // fall through on purpose
                    // Normal and any other type, including getters and setters, go through
                    // GetMethodCallTarget, which picks the handler by type.
                    default: {
                            return this.HandleMethodCall(caller, request, rpcMethod);
                        }
                }
            } finally {
                lock (requestSyncRoot) {
                    cts?.Cancel();
                }
            }
        }

        /// <summary>
        /// Per-handler subscribers are raised first, then the static ones.
        /// </summary>
        private void OnRequestGeneratedError(Messages.Client.Error error, string originalRequest, string method) {
            this.Error?.Invoke(error, originalRequest, method);
            GlobalError?.Invoke(error, originalRequest, method);
        }

        /// <summary>
        /// Reports the error and builds a response with the request's id carrying the error instead
        /// of a result.
        /// </summary>
        private Messages.Client.MethodCallResponse GenerateErrorResponse(string id, Messages.Client.Error error, Messages.Server.MethodCallRequest originalRequest) {
            var originalRequestString = originalRequest.ToString();
            this.OnRequestGeneratedError(error, originalRequestString, originalRequest.Method);
            return Messages.Client.MethodCallResponse.Create(id, error);
        }

        /// <summary>
        /// The upgradeable read lock can be held by only one thread at a time, so concurrent
        /// requests needing loaders run one after another and a singleton is not loaded twice.
        /// </summary>
        private void PerformLazyLoadWhenNeeded(IRPCMethodName method) {
            if (!method.HasInstanceId)
                return;
            this.lazyLoaderLock.EnterUpgradeableReadLock();
            try {
                LazyLoader loader = this.lazyLoaders.FirstOrDefault(l => method.InstanceId == l.SingletonInstanceId);
                if (loader == null)
                    return; // instance already loaded or does not need loader.
                try {
                    // A loader failure is wrapped here, and the outer catch wraps it again with
                    // the instance and member names.
                    loader.Loader();
                } catch (Exception ex) {
                    throw new Exception("Unable to lazy load '" + loader.SingletonInstanceId + "' needed by '" + method.MemberName + "'.", ex);
                }
                // The loader is removed only if the expected id is now registered; otherwise it
                // stays and is retried on a later request.
                if (this.registeredInstances.ContainsKey(loader.SingletonInstanceId)) {
                    // Upgrades from the upgradeable read lock held above, which
                    // ReaderWriterLockSlim permits.
                    this.lazyLoaderLock.EnterWriteLock();
                    this.lazyLoaders.Remove(loader);
                    this.lazyLoaderLock.ExitWriteLock();
                }
            } catch (Exception ex) {
                throw new Exception("Unable to lazy load module needed by '" + method.InstanceId + "." + method.MemberName + "'.", ex);
            } finally {
                lazyLoaderLock.ExitUpgradeableReadLock();
            }
        }
    }
}
