namespace GarmeVan.Modules.Contracts.Plugins
{
    /// <param name="plugin">
    /// The plugin which was successfully loaded from GarmeVan
    /// </param>
    public delegate void PluginLoadedEventHandler( IPlugin plugin );
}
