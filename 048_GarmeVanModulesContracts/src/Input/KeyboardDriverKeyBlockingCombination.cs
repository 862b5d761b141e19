/*
 * Describes a key-and-modifier combination and tests whether a reported key state falls under it.
 */
using GarmeVan.Common;

namespace GarmeVan.Modules.Contracts.Input;

public class KeyboardDriverKeyBlockingCombination
{
    public VirtualKey VirtualKeyCode;
    public ScanCode ScanCode;

    public ModifierUsageType Alt;
    public ModifierUsageType Shift;
    public ModifierUsageType Ctrl;
    public ModifierUsageType Win;

    /// <summary>
    /// True only when the combination is active and every part it sets is reported present. An
    /// empty key and scan code skips the key test, and a None modifier skips that modifier. For
    /// example, with Ctrl set and the key empty, any call with ctrl true returns true.
    /// </summary>
    public bool IsForbidden(bool alt, bool win, bool ctrl, bool shift, bool scanCode)
    {
        if (!IsActive)
            return false;

        return (
            ((VirtualKeyCode == 0 && ScanCode == 0) || scanCode) &&
            (Alt == ModifierUsageType.None || alt) &&
            (Shift == ModifierUsageType.None || shift) &&
            (Ctrl == ModifierUsageType.None || ctrl) &&
            (Win == ModifierUsageType.None || win)
        );
    }

    /// <summary>
    /// False only when the key code and scan code are both 0 and every modifier is None, so an
    /// all-empty combination forbids nothing.
    /// </summary>
    public bool IsActive => (!(VirtualKeyCode == 0 && ScanCode == 0) || (Alt != ModifierUsageType.None || Shift != ModifierUsageType.None || Ctrl != ModifierUsageType.None || Win != ModifierUsageType.None));
}
