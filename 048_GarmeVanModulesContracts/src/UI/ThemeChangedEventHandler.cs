/*
 * Declares a parameterless, void callback type for theme-change notifications.
 */
namespace GarmeVan.Modules.Contracts.UI
{
    public delegate void ThemeChangedEventHandler();
}
