namespace GarmeVan.Modules.Contracts.Browsers
{
    /// <summary>Settings of a browser that shows no window.</summary>
    public class HeadlessBrowserSettings : BrowserSettings
    {
    }
}
