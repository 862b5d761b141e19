/*
 * Lifetime-aware RPC instances are notified when they are registered with an IMessageHandler and
 * raise Destroyed; IRPCDisposable exposes an uncached Dispose. Delegates cover destroyed instances
 * and raw JArray event arguments.
 */
using JsonRPC.Delegates;
using System;
using JsonRPC.Reflection;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    public delegate void InstanceDestroyedEventHandler(object instance);

    public delegate void UntransformedEventCallbackEventHandler(JArray args);

    public interface IRPCLifeTimeAwareInstance : IRPCInstance, IDisposable
    {
        void OnRegisteredToMessageHandler(IMessageHandler messageHandler);

        [RPC(cache: CacheType.DontCache)]
        event InstanceDestroyedEventHandler Destroyed;
    }

    public interface IRPCDisposable : IDisposable
    {
        [RPC(cache: CacheType.DontCache)]
        void Dispose();
    }
}
