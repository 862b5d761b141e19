using System.Net.Sockets;
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Network
{
    /// <summary>The machine's network adapters.</summary>
    [RPC("garmeVan.network.adapters")]
    public interface INetworkAdapters
    {
        [RPC]
        Task<INetworkAdapter[]> GetAdaptersAsync();
    }

    [RPC("garmeVan.network.adapter")]
    public interface INetworkAdapter : IRPCInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        string Id { get; }
    }

    [RPC("garmeVan.network.ipAddress")]
    public interface IIpAddress
    {
        [RPC(CacheType = CacheType.Immutable)]
        AddressFamily AddressFamily { get; }

        [RPC(CacheType = CacheType.Immutable)]
        string Address { get; }
    }
}
