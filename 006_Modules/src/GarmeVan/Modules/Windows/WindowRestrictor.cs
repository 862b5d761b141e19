using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

/// <summary>Contains methods used to restrict windows to site areas.</summary>
namespace GarmeVan.Modules.Windows
{
    /// <summary>Helper methods for restricting windows</summary>
    public class WindowRestrictor
    {
        /// <summary>Applies a restriction to a window.</summary>
        /// <param name="logger">A logger.</param>
        /// <param name="window">The window.</param>
        /// <param name="rule">The restriction rule.</param>
        /// <param name="area">
        /// <para>
        /// This parameter indicates the area which the window used during calculating the window's
        /// area prior to using a restriction rule. When using a GarmeVanArea this parameter
        /// typically will indicate the whole desktop, when using a GarmeVanWorkArea this parameter
        /// will indicate the working area for the display the window is displayed on.
        /// </para>
        /// <para>
        /// If a restriction rule has no area defined these settings is ignored.
        /// </para>
        /// </param>
        /// <param name="areaRect">The area's rectangle property.</param>
        /// <param name="originalWindowRect">
        /// Set to an empty rectangle.
        /// </param>
        /// <returns>The outcome of the restriction.</returns>
        public static WindowAreaRestrictionResult ApplyRestrictionToWindow(ILogger logger, IWindow window, WindowAreaRestrictionRule rule, IArea area, Rectangle areaRect, out Rectangle originalWindowRect)
        {
            originalWindowRect = new Rectangle();
            var restoreState = new WindowRestoreState(window, rule);
            if (!restoreState.IsValid)
            {
                return WindowAreaRestrictionResult.Unknown;
            }

            if (restoreState.WasMinimized && !rule.AreaRestrictionConfig.AllowMinimizing)
            {
                window.Restore();
            }

            if (rule.AreaRestrictionConfig.WindowAreaRestrictMode != WindowAreaRestrictMode.LockToArea &&
                WindowIsCapturedByAnotherProcess(window))
            {
                return WindowAreaRestrictionResult.Unknown;
            }

            if (rule.AreaRestrictionConfig.WindowAreaRestrictMode == WindowAreaRestrictMode.LockToArea)
            {
                restoreState.NewWindowRect = areaRect;
            }
            else if (!CalculateNewWindowDimension(rule, area, restoreState, areaRect))
            {
                return WindowAreaRestrictionResult.NoActionNeeded;
            }

            originalWindowRect = restoreState.OriginalWindowRect;
            return SetWindowSizeAndPos(window, in originalWindowRect, in restoreState.NewWindowRect);
        }

        private static bool WindowIsCapturedByAnotherProcess(IWindow window)
        {
            var tid = NativeMethods.GetWindowThreadId(window.Hwnd);
            var guiThreadInfo = new GUITHREADINFO();
            int size = Marshal.SizeOf(guiThreadInfo);
            guiThreadInfo.cbSize = (uint)size;
            var success = GetGUIThreadInfo(tid, ref guiThreadInfo);
            if (success)
            {
                return guiThreadInfo.hwndCapture != HWND.NULL;
            }

            return false;
        }

        /// <summary>Calculates the new window dimension.</summary>
        private static bool CalculateNewWindowDimension(WindowAreaRestrictionRule rule, IArea area, WindowRestoreState twr, Rectangle areaRect)
        {
            if (twr.WasMaximized)
            {
                // Special handling for maximized windows: the window rectangle retrieved is
                // a) not the actual window rect, but the last restored rect prior to maximizing
                // b) larger than the real (visible) window size because of border and shadow

                var screen = Screen.FromRectangle(twr.OriginalWindowRect);
                twr.NewWindowRect = screen.WorkingArea;

                if (area is IWorkArea && twr.NewWindowRect.Contains(areaRect))
                {
                    return false;
                }
            }
            else if (twr.WasMinimized && !rule.AreaRestrictionConfig.AllowMinimizing)
            {
                // This branch is for the special case in which the minimized window rectangle includes the
                // other non-client parts of the window. As returned by GetWindowRect these may be
                // -32000/-32000/-31766/-31972 - wherever this is not positioned as part of our computations
                // we need to set the position zero size explicitly prior to setting the final values.
                twr.NewWindowRect = areaRect;
            }

            // If areaRect contains the original window rectangle calculate no new values.
            if (areaRect.Contains(twr.OriginalWindowRect))
            {
                return false;
            }

            RestrictResizeWindowRect(ref twr.NewWindowRect, areaRect);
            return true;
        }

        internal static bool GetWindowBounds(IWindow window, out RECT rect, bool preferWorkingArea)
        {
            RECT clientRect = new RECT();
            if (preferWorkingArea)
            {
                if (User32.GetClientRect(window.Hwnd, ref clientRect))
                {
                    POINT clientOrigin = clientRect.Location;
                    User32.ClientToScreen(window.Hwnd, ref clientOrigin);

                    rect = new RECT(clientOrigin.X, clientOrigin.Y, clientOrigin.X + clientRect.right, clientOrigin.Y + clientRect.bottom);
                    return true;
                }
            }

            if (DwmApi.DwmGetWindowAttribute<RECT>(window.Hwnd, DwmApi.DWMWINDOWATTRIBUTE.DWMWA_EXTENDED_FRAME_BOUNDS, out rect) != 0)
            {
                // Fall back to GetWindowRect if the extended frame bounds are not available
                if (!User32.GetWindowRect(window.Hwnd, out rect))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Modifies a Window's dimension using a new rectangle while ignoring the shadow border.</summary>
        public static void SetWindowRectWithoutShadowBorder(HWND hwnd, Rectangle finalWindowRect)
        {
            RECT windowRect;
            User32.GetWindowRect(hwnd, out windowRect);

            RECT frameRect;
            if (DwmApi.DwmGetWindowAttribute<RECT>(hwnd, DwmApi.DWMWINDOWATTRIBUTE.DWMWA_EXTENDED_FRAME_BOUNDS, out frameRect) != 0)
            {
                frameRect = windowRect;
            }

            var leftBorder = frameRect.left - windowRect.left;
            var topBorder = frameRect.top - windowRect.top;
            var rightBorder = windowRect.right - frameRect.right;
            var bottomBorder = windowRect.bottom - frameRect.bottom;

            User32.SetWindowPos(hwnd, HWND.NULL, finalWindowRect.X - leftBorder, finalWindowRect.Y - topBorder, finalWindowRect.Width + rightBorder + leftBorder, finalWindowRect.Height + bottomBorder + topBorder, User32.SetWindowPosFlags.SWP_NOZORDER | User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOSENDCHANGING | User32.SetWindowPosFlags.SWP_DEFERERASE | User32.SetWindowPosFlags.SWP_ASYNCWINDOWPOS);
        }

        private static WindowAreaRestrictionResult SetWindowSizeAndPos(IWindow window, in Rectangle originalWindowRect, in Rectangle newWindowRect)
        {
            if (newWindowRect == originalWindowRect)
            {
                // Doesn't require potential size or position changes.
                return WindowAreaRestrictionResult.NoActionNeeded;
            }

            // Windows will not include those shadows in the absolute postion we are setting
            SetWindowRectWithoutShadowBorder(window.Hwnd, newWindowRect);

            return WindowAreaRestrictionResult.SizeOrPositionChanged;
        }

        private static void RestrictResizeWindowRect(ref Rectangle windowRect, Rectangle areaRect)
        {
            // First reduce the size of windows larger then the area rectangle.
            if (windowRect.Width > areaRect.Width)
            {
                windowRect.Width = areaRect.Width;
            }

            if (windowRect.Height > areaRect.Height)
            {
                windowRect.Height = areaRect.Height;
            }

            // Then move the (possibly resized) window if required within the area.
            if (windowRect.Right >= areaRect.Left &&
                windowRect.Left <= areaRect.Right &&
                windowRect.Bottom >= areaRect.Top &&
                windowRect.Top <= areaRect.Bottom)
            {
                if (windowRect.Left < areaRect.Left)
                {
                    windowRect.Offset(areaRect.Left - windowRect.Left, 0);
                }
                else if (windowRect.Right > areaRect.Right)
                {
                    windowRect.Offset(areaRect.Right - windowRect.Right, 0);
                }

                if (windowRect.Top < areaRect.Top)
                {
                    windowRect.Offset(0, areaRect.Top - windowRect.Top);
                }
                else if (windowRect.Bottom > areaRect.Bottom)
                {
                    windowRect.Offset(0, areaRect.Bottom - windowRect.Bottom);
                }
            }
            else
            {
                // Place the window at the center of the area because otherwise
                // there is no intersection which must remain.
                windowRect.Location = new Point(areaRect.Left + (areaRect.Width / 2) - (windowRect.Width / 2),
                    areaRect.Top + (areaRect.Height / 2) - (windowRect.Height / 2));
            }

            // Even the above can result in an empty window which is not valid
            // even when just restricting the size by setting it's size explicitly.
            if (windowRect.IsEmpty)
            {
                windowRect.Size = new Size(windowRect.Size.Width == 0 ? 1 : windowRect.Size.Width, windowRect.Size.Height == 0 ? 1 : windowRect.Size.Height);
            }
        }

    }
}
