/*
 * Declares the accessibility menu dialog over JSON-RPC as a no-result dialog with read-only
 * settings and a settings-changed event.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Resources;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.accessibilityMenu")]
    public interface IAccessibilityMenuDialog : INoResultDialog
    {
        [RPC]
        AccessibilityMenuDialogSettings Settings { get; }

        [RPC]
        event AccessibilityMenuDialogSettingsChangedEventHandler SettingsChanged;
    }
}
