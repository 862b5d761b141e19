/*
 * Turns the context menu on or off, or ties it to the toolbar button state with a fallback.
 */
namespace GarmeVan.Configuration
{


    public enum BrowserContextMenuState
    {
        False,

        True,

        UseToolbarButtonStateOrFalse,

        UseToolbarButtonStateOrTrue
    }
}
