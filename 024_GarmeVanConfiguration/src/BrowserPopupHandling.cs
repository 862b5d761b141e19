/*
 * Lists the choices for a popup: block, navigate, new window or external browser.
 */
namespace GarmeVan.Configuration
{


    public enum BrowserPopupHandling
    {
        Block,
        Navigate,
        NewWindow,
        OpenExternalBrowser
    }
}
