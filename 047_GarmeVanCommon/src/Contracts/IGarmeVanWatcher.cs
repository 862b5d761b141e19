/*
 * RPC callback contract through which a watcher is told the application is ready.
 */
using JsonRPC;

namespace GarmeVan.Common.Contracts
{
    [RPC("garmeVan.garmeVanWatcher")]
    public interface IGarmeVanWatcher
    {
        [RPC(IgnoreDuplex = true)]
        void OnGarmeVanReady();
    }
}
