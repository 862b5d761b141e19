/*
 * Wraps one object exposed over RPC and hands out call handlers for its methods, property getters,
 * property setters and events. Handlers are looked up by member name in RPCTypeInfo, built once,
 * and cached per name. If the instance supplies a synchronization context, each call is marshalled
 * onto it. The descriptor also tracks which client connections use the instance, keeping
 * ref-counted instances in step. It raises UnregisteringCompleted exactly once, after
 * OnUnregistering has been called and the last connection has gone.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC.Delegates;
using JsonRPC.Reflection;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    internal class MessageCapableInstanceDescriptor
    {
        public delegate void MessageCapableInstanceDescriptorEventHandler(MessageCapableInstanceDescriptor descriptor);
        public event MessageCapableInstanceDescriptorEventHandler UnregisteringCompleted;

        /// <summary>
        /// Both flags are read and written under syncRoot so the completion event cannot fire twice
        /// from racing RemoveUsage and OnUnregistering calls.
        /// </summary>
        private bool isUnregistering;
        private bool unregisteringCompletedRaised;
        public bool IsUnregistering
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.isUnregistering;
                }
            }
        }

        public readonly object Instance;
        public readonly string InstanceId;
        private readonly IMessageHandler owner;

        private readonly object syncRoot = new object();
        /// <summary>
        /// Used as a concurrent set: key and value are the same connection, and only presence and
        /// Count matter.
        /// </summary>
        private readonly ConcurrentDictionary<ClientConnection, ClientConnection> clientConnectionUsingThisInstance = new ConcurrentDictionary<ClientConnection, ClientConnection>();
        private readonly ConcurrentDictionary<string, RegisterableEvent> registeredEventHandlers = new ConcurrentDictionary<string, RegisterableEvent>();
        private readonly ConcurrentDictionary<string, HandleMethodCallDelegate> registeredMethodHandlers = new ConcurrentDictionary<string, HandleMethodCallDelegate>();
        private readonly ConcurrentDictionary<string, HandleMethodCallDelegate> registeredPropertyGetHandlers = new ConcurrentDictionary<string, HandleMethodCallDelegate>();
        private readonly ConcurrentDictionary<string, HandleMethodCallDelegate> registeredPropertySetHandlers = new ConcurrentDictionary<string, HandleMethodCallDelegate>();
        public readonly RPCTypeInfo RPCTypeInfo;

        internal MessageCapableInstanceDescriptor(IMessageHandler owner, RPCTypeInfo rpcTypeInfo, object instance)
        {
            this.owner = owner;
            this.Instance = instance;
            this.InstanceId = rpcTypeInfo.GetInstanceId(instance);
            this.RPCTypeInfo = rpcTypeInfo;
        }

        /// <summary>
        /// Returns the delegate unchanged when the instance does not provide a synchronization
        /// context; otherwise it returns a wrapper.
        /// </summary>
        private HandleMethodCallDelegate EnsureMethodCallIsProxied(HandleMethodCallDelegate originalMethodCallDelegate)
        {
            var self = this.Instance;
            var synchronizationContextProvider = self as IRPCMethodCallSynchronizationContextProvider;

            if (synchronizationContextProvider == null)
            {
                return originalMethodCallDelegate;
            }

            return (parameters, metaData) =>
            {
                // Read on every call, so a provider whose context is null at that moment gets the
                // call run directly on the calling thread.
                var synchronizationContext = synchronizationContextProvider.SynchronizationContext;

                if (synchronizationContext == null)
                {
                    return originalMethodCallDelegate(parameters, metaData);
                }

                var tcs = new TaskCompletionSource<JToken>();
                // ClientConnection.Current is captured on the calling thread, because the posted
                // callback runs elsewhere and would otherwise not see the right connection.
                var currentClientConnection = ClientConnection.Current;

                synchronizationContext.Post((_) =>
                {
                    var prevClientConnection = ClientConnection.Current;
                    var prevMessageHandler = ClientConnection.CurrentMessageHandler;
                    ClientConnection.SetCurrent(currentClientConnection, this.owner);
                    try
                    {
                        tcs.SetResult(originalMethodCallDelegate(parameters, metaData));
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    finally
                    {
                        // Restores the target thread's previous connection and handler so the
                        // ambient values do not leak into later work posted to the same context.
                        ClientConnection.SetCurrent(prevClientConnection, prevMessageHandler);
                    }
                }, null);

                // The caller blocks until the posted call has run, so the handler stays
                // synchronous and exceptions resurface on the calling thread.
                return tcs.Task.GetAwaiter().GetResult();
            };
        }

        public HandleMethodCallDelegate GetMethodHandler(string methodName)
        {
            if (this.registeredMethodHandlers.TryGetValue(methodName, out var methodHandler))
            {
                return methodHandler;
            }

            // Only the first descriptor with a matching name is used, so with overloaded names one
            // overload serves every call.
            var method = this.RPCTypeInfo.MethodDescriptors.FirstOrDefault(descriptor => descriptor.MemberName == methodName);
            if (method == null)
            {
                return null;
            }

            methodHandler = (parameters, metaData) =>
            {
                return IMessageHandlerEx.HandleMethodCall(
                    this.owner,
                    method.Invoker,
                    method.Parameters.Select(p => p.ParameterInfo).ToArray(),
                    this.Instance,
                    parameters,
                    method.ReturnType,
                    metaData);
            };

            methodHandler = this.EnsureMethodCallIsProxied(methodHandler);

            // If two threads race, both build a handler; only the first is stored, but the other
            // one returned behaves the same.
            this.registeredMethodHandlers.TryAdd(methodName, methodHandler);
            return methodHandler;
        }

        public HandleMethodCallDelegate GetPropertySetHandler(string propertyName)
        {
            if (this.registeredPropertySetHandlers.TryGetValue(propertyName, out var methodHandler))
            {
                return methodHandler;
            }

            // Only properties with a setter match, so a read-only property yields null here and is
            // handled by the getter path instead.
            var property = this.RPCTypeInfo.PropertyDescriptors.FirstOrDefault(descriptor => descriptor.HasSetter && descriptor.MemberName == propertyName);
            if (property == null)
            {
                return null;
            }

            methodHandler = (parameters, metaData) =>
            {
                return IMessageHandlerEx.HandleMethodCall(
                    this.owner,
                    property.SetterInvoker.Value,
                    property.SetterParameters.Value,
                    this.Instance,
                    parameters,
                    property.PropertyType,
                    metaData);
            };

            methodHandler = this.EnsureMethodCallIsProxied(methodHandler);

            this.registeredPropertySetHandlers.TryAdd(propertyName, methodHandler);
            return methodHandler;
        }

        public HandleMethodCallDelegate GetPropertyGetHandler(string propertyName)
        {
            if (this.registeredPropertyGetHandlers.TryGetValue(propertyName, out var methodHandler))
            {
                return methodHandler;
            }

            // Only properties with a getter match; a name that matches no such property yields
            // null, and nothing is cached for it.
            var property = this.RPCTypeInfo.PropertyDescriptors.FirstOrDefault(descriptor => descriptor.HasGetter && descriptor.MemberName == propertyName);
            if (property == null)
            {
                return null;
            }

            methodHandler = (parameters, metaData) =>
            {
                return IMessageHandlerEx.HandleMethodCall(
                    this.owner,
                    property.GetterInvoker.Value,
                    property.GetterParameters.Value,
                    this.Instance,
                    parameters,
                    property.PropertyType,
                    metaData);
            };

            methodHandler = this.EnsureMethodCallIsProxied(methodHandler);

            this.registeredPropertyGetHandlers.TryAdd(propertyName, methodHandler);
            return methodHandler;
        }

        public RegisterableEvent GetEventData(string eventName, Action<string> onError)
        {
            if (this.registeredEventHandlers.TryGetValue(eventName, out var registeredEvent))
            {
                return registeredEvent;
            }

            var @event = this.RPCTypeInfo.EventDescriptors.FirstOrDefault(descriptor => descriptor.MemberName == eventName);
            if (@event == null)
            {
                return null;
            }

            // The onError callback of the first caller is captured in the cached event; later
            // callers with the same name get that same object.
            registeredEvent = new RegisterableEvent(this.owner, this, @event.EventInfo, eventName, onError);
            this.registeredEventHandlers.TryAdd(eventName, registeredEvent);
            return registeredEvent;
        }

        public void RemoveUsage(ClientConnection clientConnection)
        {
            // TryRemove makes the rest run once per connection, so a second call, including the
            // Disconnected event after a manual removal, is ignored.
            if (!this.clientConnectionUsingThisInstance.TryRemove(clientConnection, out _))
            {
                return;
            }

            // The method itself is the Disconnected handler, so it unsubscribes to avoid being
            // held or called again by that connection.
            clientConnection.Disconnected -= RemoveUsage;

            if (this.Instance is IRPCRefCountedInstance refCountedInstance)
            {
                refCountedInstance.ReleaseRef();
            }

            lock (this.syncRoot)
            {
                // Completion fires only when unregistering has started and this was the last
                // connection, e.g. two users removed one by one fire on the second.
                if (this.isUnregistering && !this.unregisteringCompletedRaised && this.clientConnectionUsingThisInstance.Count == 0)
                {
                    this.unregisteringCompletedRaised = true;
                    this.UnregisteringCompleted?.Invoke(this);
                }
            }
        }

        public void OnUnregistering()
        {
            lock (this.syncRoot)
            {
                this.isUnregistering = true;
                // With no connections left, completion is raised immediately here; otherwise the
                // final RemoveUsage raises it.
                if (!this.unregisteringCompletedRaised && this.clientConnectionUsingThisInstance.Count == 0)
                {
                    this.unregisteringCompletedRaised = true;
                    this.UnregisteringCompleted?.Invoke(this);
                }
            }
        }

        public bool AddUsage(ClientConnection clientConnection)
        {
            // A connection already present returns false and adds no second reference.
            if (!this.clientConnectionUsingThisInstance.TryAdd(clientConnection, clientConnection))
            {
                return false;
            }

            if (this.Instance is IRPCRefCountedInstance refCountedInstance)
            {
                refCountedInstance.AddRef();
            }

            // Subscribing before checking IsDisconnected ensures that a disconnect happening
            // between the two steps is not missed.
            clientConnection.Disconnected += RemoveUsage;
            if (clientConnection.IsDisconnected)
            {
                // Undoes the add, the subscription and the reference if the connection was already
                // gone, and reports failure.
                this.RemoveUsage(clientConnection);
                return false;
            }

            return true;
        }
    }
}
