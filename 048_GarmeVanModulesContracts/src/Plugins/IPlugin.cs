using System;
using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Plugins
{
    /// <summary>A plugin loaded by <see cref="IPlugins"/> from its manifest and configured by its <see cref="PluginConfig"/>.</summary>
    [RPC("garmeVan.plugin")]
    public interface IPlugin : IDisposable
    {
        [RPC(CacheType = CacheType.Immutable)]
        PluginManifest Manifest { get; }

        [RPC(CacheType = CacheType.Immutable)]
        PluginConfig PluginConfiguration { get; }

        void Initialize(PluginConfig configuration, PluginManifest manifest);
    }

    public interface IPlugin<TConfig> : IPlugin
    {
        TConfig Configuration { get; }
    }
}
