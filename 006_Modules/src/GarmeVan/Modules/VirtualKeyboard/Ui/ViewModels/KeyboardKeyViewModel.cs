/*
 * Defines a parameterless LED-status callback and three modifier lock states: none, single and
 * permanent.
 */
using System.Windows;

namespace GarmeVan.Modules.VirtualKeyboard.Ui.ViewModels
{
    public delegate void LedStatusCheckEventHandler();

    public enum ModifierLockState
    {
        None,
        Single,
        Permanent
    }
}
