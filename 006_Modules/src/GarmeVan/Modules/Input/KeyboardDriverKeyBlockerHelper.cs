/*
 * Turns the configured blocking combinations into the flat scan-code combo list the keyboard
 * driver service accepts, and pushes that list to the driver. Each combination fans out into one
 * combo for every allowed pairing of left and right modifier keys. The main key's scan code is
 * added last, after the modifier slots. Assigning ForbiddenCombos stores the array and sends it
 * right away, and SendCombosToDriver can be called again later to resend the current set.
 */
using GarmeVan.Modules.Contracts.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GarmeVan.Modules.Input;

public class KeyboardDriverKeyBlockerHelper
{
    private readonly Common.Contracts.Service.IGarmeVanServiceKeyboardDriver keyboardDriver;
    /// <summary>
    /// Starts as an empty array rather than null, so SelectMany in SendCombosToDriver has something
    /// to enumerate before any assignment.
    /// </summary>
    private KeyboardDriverKeyBlockingCombination[] forbiddenCombos = Array.Empty<KeyboardDriverKeyBlockingCombination>();

    public KeyboardDriverKeyBlockerHelper(Common.Contracts.Service.IGarmeVanServiceKeyboardDriver keyboardDriver)
    {
        this.keyboardDriver = keyboardDriver;
    }

    public KeyboardDriverKeyBlockingCombination[] ForbiddenCombos
    {
        get
        {
            return forbiddenCombos;
        }
        set
        {
            // A null assignment is stored as an empty array, so when the driver is active the
            // driver receives an empty combo list.
            forbiddenCombos = value ?? Array.Empty<KeyboardDriverKeyBlockingCombination>();
            SendCombosToDriver();
        }
    }

    public void SendCombosToDriver()
    {
        // While the driver is inactive nothing is sent and nothing is queued, so combos set during
        // that time reach the driver only through a later call.
        if (!keyboardDriver.IsGarmeVanDriverActive)
            return;
        Common.Contracts.Service.KeyCombo[] keyCombos = ForbiddenCombos.SelectMany(ToKeyCombos).ToArray();
        // The limit applies to the expanded combos, not to the configured entries: a single entry
        // with two modifiers that both allow left and right already yields four combos.
        if (keyCombos.Length > 64)
            throw new InvalidOperationException(StringResolver.GetString(-1889620303));
        keyboardDriver.SpecializedKeyBlockCombos = keyCombos;
    }

    /// <summary>
    /// For example, Shift with both Left and Right flags plus Ctrl with only Left, on a key with a
    /// nonzero code: Shift seeds two combos at slot 0, Ctrl fills slot 1 in each, and the key goes
    /// into slot 2, giving two combos. With no modifiers and no key code, it returns an empty
    /// array.
    /// </summary>
    private Common.Contracts.Service.KeyCombo[] ToKeyCombos(KeyboardDriverKeyBlockingCombination combination)
    {
        List<Common.Contracts.Service.KeyCombo> list = new();
        Common.ScanCode scanCode = 0;
        // An explicit scan code wins over the virtual key code, and if both are zero the key slot
        // is written as zero.
        if (combination.ScanCode != 0)
            scanCode = combination.ScanCode;
        else if (combination.VirtualKeyCode != 0)
            scanCode = GetScanCode((int)combination.VirtualKeyCode);
        bool hasShift = combination.Shift != 0;
        bool hasAlt = combination.Alt != 0;
        bool hasCtrl = combination.Ctrl != 0;
        bool hasWin = combination.Win != 0;
        int modifierCount = 0;
        int keyIndex = 0;
        if (hasShift)
            modifierCount += 1;
        if (hasAlt)
            modifierCount++;
        if (hasCtrl)
            modifierCount++;
        if (hasWin)
            modifierCount++;
        // At most three modifiers are accepted, so the key index written below never goes past 3.
        if (modifierCount > 3)
            throw new InvalidOperationException(StringResolver.GetString(-1889620237));
        // Modifiers always take slots in the order Alt, Shift, Ctrl, Win, whatever order they were
        // set in, and keyIndex ends one past the last modifier slot used.
        if (hasAlt)
            list = AddModifier(list, keyIndex++, modifierCount, combination.Alt, (Common.ScanCode)56, (Common.ScanCode)184);
        if (hasShift)
            list = AddModifier(list, keyIndex++, modifierCount, combination.Shift, (Common.ScanCode)42, (Common.ScanCode)54);
        if (hasCtrl)
            list = AddModifier(list, keyIndex++, modifierCount, combination.Ctrl, (Common.ScanCode)29, (Common.ScanCode)157);
        if (hasWin)
            list = AddModifier(list, keyIndex++, modifierCount, combination.Win, (Common.ScanCode)219, (Common.ScanCode)220);
        // A key with no modifiers still needs one empty combo so it has somewhere to be written.
        if (list.Count == 0 && scanCode != 0)
            list.Add(new Common.Contracts.Service.KeyCombo());
        // Every expanded combo gets the same key code in the slot after its modifiers.
        foreach (Common.Contracts.Service.KeyCombo item in list)
            item.Keys[keyIndex] = scanCode;
        return list.ToArray();
    }

    /// <summary>
    /// Expands the combo list for one modifier; its left and right codes are used according to the
    /// Left and Right flags in the usage type.
    /// </summary>
    private List<Common.Contracts.Service.KeyCombo> AddModifier(List<Common.Contracts.Service.KeyCombo> combos, int currentKeyIndex, int modifierCount, ModifierUsageType type, Common.ScanCode scanCodeLeft, Common.ScanCode scanCodeRight)
    {
        // The first modifier has no combos to extend, so it seeds new combos at slot 0 and
        // currentKeyIndex is not used.
        if (combos.Count == 0)
        {
            Common.Contracts.Service.KeyCombo leftCombo = new();
            Common.Contracts.Service.KeyCombo rightCombo = new();
            leftCombo.Keys[0] = scanCodeLeft;
            rightCombo.Keys[0] = scanCodeRight;
            if ((type & ModifierUsageType.Left) == ModifierUsageType.Left)
                combos.Add(leftCombo);
            if ((type & ModifierUsageType.Right) == ModifierUsageType.Right)
                combos.Add(rightCombo);
            return combos;
        }
        // Each existing combo yields one copy per allowed side, so the count multiplies by one or
        // two with every modifier.
        return combos.SelectMany(combo =>
        {
            List<Common.Contracts.Service.KeyCombo> expanded = new();
            if ((type & ModifierUsageType.Left) == ModifierUsageType.Left)
                expanded.Add(WithKey(combo, currentKeyIndex, scanCodeLeft));
            if ((type & ModifierUsageType.Right) == ModifierUsageType.Right)
                expanded.Add(WithKey(combo, currentKeyIndex, scanCodeRight));
            return expanded;
        }).ToList();
    }

    /// <summary>
    /// Builds a new combo with copied keys so that the left and right variants made from the same
    /// source do not share a Keys array.
    /// </summary>
    private Common.Contracts.Service.KeyCombo WithKey(Common.Contracts.Service.KeyCombo source, int keyIndex, Common.ScanCode scanCode)
    {
        Common.Contracts.Service.KeyCombo keyCombo = new();
        for (int j = 0; j < source.Keys.Length; j++)
            keyCombo.Keys[j] = source.Keys[j];
        keyCombo.Keys[keyIndex] = scanCode;
        return keyCombo;
    }

    /// <summary>
    /// Most keys are mapped through MapVirtualKey, but Home, Prior, Insert, Delete, Apps and Next
    /// return fixed codes instead of the mapped value.
    /// </summary>
    private Common.ScanCode GetScanCode(int virtualKey)
    {
        Keys keys = (Keys)virtualKey;
        switch (keys)
        {
        default:
            switch (keys)
            {
            default:
                return (Common.ScanCode)Vanara.PInvoke.User32.MapVirtualKey((uint)virtualKey, Vanara.PInvoke.User32.MAPVK.MAPVK_VK_TO_VSC);
            case Keys.Insert:
                return (Common.ScanCode)210;
            case Keys.Delete:
                return (Common.ScanCode)211;
            case Keys.NumLock:
                // NumLock uses the mapped code with bit 0x100 set instead of a fixed value.
                return (Common.ScanCode)(Vanara.PInvoke.User32.MapVirtualKey((uint)virtualKey, Vanara.PInvoke.User32.MAPVK.MAPVK_VK_TO_VSC) | 0x100);
            case Keys.Apps:
                return (Common.ScanCode)221;
            case Keys.Next:
                return (Common.ScanCode)209;
            }
        case Keys.Home:
            return (Common.ScanCode)199;
        case Keys.Prior:
            return (Common.ScanCode)201;
        }
    }
}
