/*
 * Exposes registry access over RPC: two root keys, both cached as fixed, and a lookup that returns
 * a key from a path string.
 */
using JsonRPC;
using GarmeVan.Common.Contracts;

namespace GarmeVan.Modules.Contracts.Registry
{
    [RPC( "garmeVan.registry" )]
    public interface IRegistry
    {
        [RPCProperty(CacheType.Fixed)]
        IRegistryKey CurrentUser { get; }

        [RPCProperty(CacheType.Fixed)]
        IRegistryKey LocalMachine { get; }

        [RPCMethod]
        IRegistryKey FromPath(string path);
    }

}
