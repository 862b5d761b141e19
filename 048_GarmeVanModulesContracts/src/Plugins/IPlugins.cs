using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Plugins
{
    [RPC("garmeVan.plugins")]
    public interface IPlugins
    {
        [RPC]
        event PluginLoadedEventHandler PluginLoaded;

        [RPC(CacheType = CacheType.Never)]
        IPlugin[] All { get; }

        [RPC(CacheType = CacheType.Never)]
        PluginManifest[] Manifests { get; }

        [RPC]
        IPlugin LoadPlugin(PluginConfig configuration);

        [RPC]
        void UnloadPlugin(IPlugin plugin);

        [RPC]
        IPlugin FindByName(string name);

        [RPC]
        IPlugin[] FindByType(string type);
    }
}
