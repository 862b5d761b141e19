/*
 * Captures a window's state before area restrictions move it. It records whether the window was
 * minimized or maximized, from its placement's show command, and its current bounds. The bounds
 * are kept as the original and as a copy the caller may change. If the bounds can't be read or are
 * empty, the state is marked invalid. The one exception is a minimized window when the rule
 * forbids minimizing.
 */
using System.Drawing;
using NativeWin32;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Windows;
using Vanara.PInvoke;
using Rectangle = System.Drawing.Rectangle;

internal sealed class WindowRestoreState
{
    private bool isValid = true;

    private bool wasMaximized;

    private bool wasMinimized;

    private Rectangle originalWindowRect;

    /// <summary>
    /// Public field, unlike the other members; it starts as a copy of the original bounds and can
    /// be overwritten freely.
    /// </summary>
    public Rectangle NewWindowRect;

    public bool IsValid
    {
        get
        {
            return isValid;
        }
        private set => isValid = value;
    }

    public bool WasMaximized
    {
        get
        {
            return wasMaximized;
        }
        private set => wasMaximized = value;
    }

    public bool WasMinimized
    {
        get
        {
            return wasMinimized;
        }
        private set => wasMinimized = value;
    }

    public Rectangle OriginalWindowRect
    {
        get
        {
            return originalWindowRect;
        }
        private set => originalWindowRect = value;
    }

    public WindowRestoreState(IWindow window, WindowAreaRestrictionRule rule)
    {
        OriginalWindowRect = default(Rectangle);
        NewWindowRect = default(Rectangle);
        NativeMethods.WINDOWPLACEMENT wINDOWPLACEMENT =
            NativeMethods.GetWindowPlacement(window.Hwnd);
        // Any of the four minimize-style show commands counts as minimized; only SW_SHOWMAXIMIZED
        // and SW_MAXIMIZE count as maximized.
        WasMinimized = wINDOWPLACEMENT.showCmd == Vanara.PInvoke.ShowWindowCommand.SW_MINIMIZE ||
                       wINDOWPLACEMENT.showCmd == Vanara.PInvoke.ShowWindowCommand.SW_FORCEMINIMIZE ||
                       wINDOWPLACEMENT.showCmd == Vanara.PInvoke.ShowWindowCommand.SW_SHOWMINIMIZED ||
                       wINDOWPLACEMENT.showCmd ==
                       Vanara.PInvoke.ShowWindowCommand.SW_SHOWMINNOACTIVE;
        WasMaximized = wINDOWPLACEMENT.showCmd == Vanara.PInvoke.ShowWindowCommand.SW_SHOWMAXIMIZED ||
                       wINDOWPLACEMENT.showCmd == Vanara.PInvoke.ShowWindowCommand.SW_MAXIMIZE;
        if (!WindowRestrictor.GetWindowBounds(window, out Vanara.PInvoke.RECT rect, WasMaximized))
        {
            // The state stays valid only when minimizing is disallowed and the window was
            // minimized. In every other case unreadable bounds make it invalid.
            if (rule.AreaRestrictionConfig.AllowMinimizing || !WasMinimized)
            {
                IsValid = false;
            }

            return;
        }

        // Rectangle is a struct, so the original and new bounds are independent copies of the same
        // values.
        OriginalWindowRect = (NewWindowRect = (Rectangle)rect);
        if (OriginalWindowRect.IsEmpty)
        {
            // Empty bounds follow the same rule as unreadable ones. The rectangles are still
            // stored, so they read as empty, not as default.
            if (rule.AreaRestrictionConfig.AllowMinimizing || !WasMinimized)
            {
                IsValid = false;
            }
        }
    }
}
