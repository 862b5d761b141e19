/*
 * Contract of the component that dispatches incoming RPC messages and tracks what can be called.
 * Handle receives the calling ClientConnection and the raw message text and asynchronously yields
 * a MethodCallResponse. The registration methods add or remove instances, named methods, events
 * and lazily created instances. Its events report errors, slow requests, unregistered instances,
 * received requests, ready responses and event responses.
 */
using JsonRPC.Messages.Client;
using JsonRPC.Messages.Server;
using JsonRPC.Statistics;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace JsonRPC
{
    public delegate void MessageHandlerErrorEventHandler(Error error, string request, string method);
    public delegate void MessageHandlerRequestTakesTooLongEventHandler(MethodCallRequest request);
    public delegate void MessageHandlerInstanceUnregisteredEventHandler(string instanceId);
    public delegate void MessageHandlerRequestReceivedEventHandler(MethodCallRequest request);
    public delegate void MessageHandlerResponseReadyEventHandler(MethodCallResponse response);
    public delegate void MessageHandlerEventResponseReceivedEventHandler(EventResponse eventResponse);

    public interface IMessageHandler
    {
        JsonSerializer Serializer { get; }
        /// <summary>
        /// RPCTypeConverter.ReadJson calls this to turn a transmitted instance id back into the
        /// registered object.
        /// </summary>
        object FindRegisteredInstance(string instanceId);
        Task<MethodCallResponse> Handle(ClientConnection caller, string message);

        void RegisterInstance(object source);

        void UnregisterInstance(object source);

        /// <summary>
        /// Two handler shapes: one receives only the JToken arguments, the other also receives
        /// RPCMethodCallMetaData.
        /// </summary>
        void RegisterMethod(string method, HandleMethodCallDelegateSimple handler);

        void RegisterMethod(string method, HandleMethodCallDelegate handler);

        void UnregisterMethod(string method);

        void RegisterEvent<T>(string eventName, T instance, EventInfo eventInfo);

        void UnregisterEvent(string eventName);

        void RegisterLazyInstance<T>(Func<T> onLoad, Type rpcType = null);

        void RegisterConnectionDependentResourceUsage(IConnectionDependentResource resource, ClientConnection clientConnection);

        /// <summary>
        /// RPCTypeConverter.WriteJson calls this for every element it serializes, passing
        /// ClientConnection.Current.
        /// </summary>
        bool MarkRpcInstanceUsage(object instance, ClientConnection clientConnection);

        void FireInstanceUnregistered(string instanceId);

        event MessageHandlerErrorEventHandler Error;
        event MessageHandlerRequestTakesTooLongEventHandler RequestTakesTooLong;
        event MessageHandlerInstanceUnregisteredEventHandler InstanceUnregistered;
        event MessageHandlerRequestReceivedEventHandler RequestReceived;
        event MessageHandlerResponseReadyEventHandler ResponseReady;
        event MessageHandlerEventResponseReceivedEventHandler EventResponseReceived;
    }
}
