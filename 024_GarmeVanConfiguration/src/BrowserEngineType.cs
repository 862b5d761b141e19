/*
 * Lists the browser engines that a configuration can select.
 */
namespace GarmeVan.Configuration
{


    public enum BrowserEngineType
    {
        Edge,
        Electron,
        AppContainer
    }
}
