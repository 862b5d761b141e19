/*
 * Places the browser layout at the bottom or the top, and has just two values.
 */
namespace GarmeVan.Configuration
{


    public enum BrowserLayout
    {
        Bottom,
        Top
    }
}
