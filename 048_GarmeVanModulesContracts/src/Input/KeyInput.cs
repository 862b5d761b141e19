/*
 * Carries one keyboard event (virtual key, scan code, typed character, modifier flags and whether
 * the key went down or up) and gives it a readable text form.
 */
using System.Diagnostics;
using GarmeVan.Common;

namespace GarmeVan.Modules.Contracts.Input;

[DebuggerDisplay("{ToString()}")]
public class KeyInput
{
    public bool Alt;

    public char Character;

    public bool Ctrl;

    public bool IsKeyDown;

    public long ScanCode;

    public bool Shift;

    public VirtualKey VirtualKey;

    public KeyInput(VirtualKey virtualKey, long scanCode, char character, bool alt, bool ctrl, bool shift, bool isKeyDown)
    {
        VirtualKey = virtualKey;
        Alt = alt;
        Ctrl = ctrl;
        Shift = shift;
        IsKeyDown = isKeyDown;
        ScanCode = scanCode;
        Character = character;
    }

    /// <summary>
    /// Builds text such as KEYDOWN:CTRL+SHIFT+ followed by the virtual key's name. Modifiers always
    /// appear in the order Ctrl, Alt, Shift, and the scan code and character are left out.
    /// </summary>
    public override string ToString()
    {
        var text = (IsKeyDown ? "KEYDOWN:" : "KEYUP:");

        if (Ctrl)
            text += "CTRL+";

        if (Alt)
            text += "ALT+";

        if (Shift)
            text += "SHIFT+";

        text += VirtualKey;

        return text;
    }
}
