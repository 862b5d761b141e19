using System.Threading.Tasks;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Resources;

namespace GarmeVan.Modules.Contracts.MessageHubs
{
    /// <param name="request">The request to reply to, or null for a message sent without one.</param>
    public delegate void MessageRecevedEventHandler(IMessageHub hub, JToken message, IMessageHubRequest request);

    public delegate void ClosedEventHandler(IMessageHub hub);

    /// <summary>Named publish/subscribe hubs shared by the runtime's clients.</summary>
    [RPC("garmeVan.messageHubs")]
    public interface IMessageHubs
    {
        [RPC(CacheType = CacheType.Never)]
        IMessageHub[] All { get; }

        [RPC]
        IMessageHub Create(string name);

        [RPC]
        IMessageHub Get(string name, bool generateWhenNeeded);

        [RPC]
        IMessageHub GetForClientConnection(bool generateWhenNeeded);

        [RPC]
        IMessageHub Global { get; }
    }

    [RPC("garmeVan.messageHubs.hub")]
    public interface IMessageHub : IResource
    {
        [RPC(CacheType = CacheType.Immutable)]
        string Name { get; }

        [RPC]
        event MessageRecevedEventHandler Received;

        [RPC]
        event ClosedEventHandler Closed;

        [RPC]
        void Send(JToken message);

        [RPC]
        Task<JToken> Request(JToken message, long timeoutInMilliseconds);
    }

    [RPC("garmeVan.messageHubs.request")]
    public interface IMessageHubRequest : IResource
    {
        [RPC]
        void Reply(JToken response);
    }
}
