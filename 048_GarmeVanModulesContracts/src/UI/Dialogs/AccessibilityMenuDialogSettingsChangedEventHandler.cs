/*
 * Declares a callback that receives the changed accessibility menu settings.
 */
namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public delegate void AccessibilityMenuDialogSettingsChangedEventHandler(AccessibilityMenuDialogSettings settings);
}
