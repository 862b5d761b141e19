using JsonRPC;

namespace GarmeVan.Modules.Contracts.MessageClientProxies
{
    public delegate void MessageClientProxyCallback(string jsonArguments);

    /// <summary>Clients of other processes' message servers, for callers that speak JSON.</summary>
    [RPC("garmeVan.messageClientProxies")]
    public interface IMessageClientProxies
    {
        [RPC]
        IMessageClientProxy Create(string address);

        [RPC]
        void RemoveAll(IMessageClientProxy[] proxies);
    }

    [RPC("garmeVan.messageClientProxy")]
    public interface IMessageClientProxy : IRPCLifeTimeAwareInstance
    {
        [RPC]
        void FireInstanceUnregistered(string instanceId);

        [RPC]
        void Notify(string methodName, string jsonArguments, string stackTrace = null);

        [RPC]
        void Send(string methodName, string jsonArguments, string stackTrace = null);

        [RPC]
        string Request(string methodName, string jsonArguments, string stackTrace = null);

        [RPC]
        int RegisterCallback(string name, MessageClientProxyCallback callback, string stackTrace = null);

        [RPC]
        void UnregisterCallback(string name, int callbackId, string stackTrace = null);

        [RPC]
        void Crash();

        [RPC]
        void ActivateDebugMode();

        [RPC(CacheType = CacheType.Never)]
        bool IsConnected { get; }

        [RPC]
        void Remove();
    }
}
