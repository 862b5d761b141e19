/*
 * Finds the culture of the keyboard layout active on a window's thread, starting from either an
 * automation element or a window handle. The lookup runs inside AttachedThreadInputAction, which
 * attaches the target thread's input to the calling thread, runs a callback, then detaches. Its
 * overloads differ only in how they find the target thread. The result is null when the handle is
 * zero, the attach fails or the layout has no matching culture.
 */
using System;
using System.Globalization;
using Vanara.PInvoke;

namespace GarmeVan.UIAutomation
{
    public static class WindowHelper
    {
        public static CultureInfo GetCultureFromAutomationElementWindow(UIAutomationElement element)
        {
            // A null element skips the handle lookup. A zero handle returns null without calling
            // into User32.
            var windowHandleView = element?.Properties.NativeWindowHandle;
            var windowHandle = windowHandleView != null ? (IntPtr)windowHandleView : IntPtr.Zero;
            return windowHandle != IntPtr.Zero ? GetCultureInfoFromWindow((HWND)windowHandle) : null;
        }

        public static CultureInfo GetCultureInfoFromWindow(HWND windowHandle)
        {
            if (windowHandle == default)
                return null;

            // Get the input locale of the window's thread (unmanaged)
            // https://msdn.microsoft.com/en-us/library/windows/desktop/dd318121.aspx

            return AttachedThreadInputAction(windowHandle, () =>
            {
                var keyboardLayout = User32.GetKeyboardLayout(User32.GetWindowThreadProcessId(windowHandle, out _));

                try
                {
                    // The low 16 bits of a keyboard layout handle are its language identifier. For
                    // example, a layout of 0x04090409 gives 0x0409, the en-US culture. An id with
                    // no matching culture makes GetCultureInfo throw, and the catch turns that
                    // into null.
                    return CultureInfo.GetCultureInfo((int)((long)keyboardLayout & 0xFFFF));
                }
                catch
                {
                    return null;
                }
            }, null);
        }

        /// <summary>
        /// Targets the thread of whichever window is in the foreground at the time of the call.
        /// </summary>
        public static T AttachedThreadInputAction<T>(Func<T> action, T defaultValue = default)
            => AttachedThreadInputAction(User32.GetWindowThreadProcessId(User32.GetForegroundWindow(), out _), action, defaultValue);

        public static T AttachedThreadInputAction<T>(HWND windowHandle, Func<T> action, T defaultValue = default)
            => AttachedThreadInputAction(User32.GetWindowThreadProcessId(windowHandle, out _), action, defaultValue);

        public static T AttachedThreadInputAction<T>(uint threadId, Func<T> action, T defaultValue = default)
        {
            // Get the current thread id.

            var currentThreadId = Kernel32.GetCurrentThreadId();
            var attachedThreadInput = false;

            try
            {
                // Attach to the current thread.

                if (threadId == currentThreadId)
                {
                    // The calling thread is already the target, so no attach call is made. The
                    // flag is still set so that action runs.
                    attachedThreadInput = true;
                }
                else
                {
                    // If AttachThreadInput returns false, action is skipped and defaultValue is
                    // returned.
                    attachedThreadInput = User32.AttachThreadInput(threadId, currentThreadId, true);
                }

                if (attachedThreadInput)
                {
                    return action();
                }

                return defaultValue;
            }
            finally
            {
                // Detaches whenever the flag is set, even when action throws.
                if (attachedThreadInput)
                    User32.AttachThreadInput(threadId, currentThreadId, false);
            }
        }
    }
}
