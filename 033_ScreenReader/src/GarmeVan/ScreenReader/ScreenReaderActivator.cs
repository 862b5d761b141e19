/*
 * Turns on the system screen-reader flag at construction and hooks alert window events, fetching
 * the accessible object behind each alert whose object id matches HandledObjectId. Dispose turns
 * the flag off and removes the hook stored in the only field.
 */
using GarmeVan.UIAutomation;
using System;
using Vanara.PInvoke;
using static Vanara.PInvoke.Oleacc;
using static Vanara.PInvoke.User32;

namespace GarmeVan.ScreenReader
{
    public sealed class ScreenReaderActivator : IDisposable
    {
        private const ObjectIdentifier HandledObjectId = (ObjectIdentifier)1;

        private HWINEVENTHOOK hook = (HWINEVENTHOOK)IntPtr.Zero;

        public ScreenReaderActivator()
        {
            ActivateScreenReader();
        }

        public void Dispose()
        {
            SystemParametersInfo<bool>(SPI.SPI_SETSCREENREADER, false, false, true);
            var hook = this.hook;
            // Zeroing the field before unhooking means a repeated Dispose skips UnhookWinEvent,
            // though the flag is cleared again on every call.
            this.hook = (HWINEVENTHOOK)IntPtr.Zero;
            if (hook != (HWINEVENTHOOK)IntPtr.Zero)
            {
                UnhookWinEvent(hook);
            }
        }

        private void ActivateScreenReader()
        {
            SystemParametersInfo<bool>(SPI.SPI_SETSCREENREADER, true, false, true);
            // Hooks only the alert event, out of context, for all processes and threads (both
            // zero).
            hook = (HWINEVENTHOOK)SetWinEventHook(
                EventConstant.EVENT_SYSTEM_ALERT,
                EventConstant.EVENT_SYSTEM_ALERT,
                default,
                CallbackGCCollectPreventer<WinEventProc>.PreventGCCollect((hWinEventHook, @event, hWnd, idObject, idChild, idEventThread, dwmsEventTime) =>
                {
                    if (idObject != HandledObjectId)
                    {
                        return;
                    }
                    // The accessible object is released as soon as the callback returns.
                    using var iAccessible = IAccessibleFromEvent(hWnd, idObject, idChild, out _);
                }),
                0,
                0,
                WINEVENT.WINEVENT_OUTOFCONTEXT);
        }

        private static ComDisposable<Accessibility.IAccessible>? IAccessibleFromEvent(HWND hWnd, ObjectIdentifier idObject, int idChild, out object varChild)
        {
            var result = AccessibleObjectFromEvent(hWnd, (uint)idObject, (uint)idChild, out var iAccessible, out varChild);
            // A failed HRESULT or a null object both yield null, so callers get a wrapper only for
            // a live object.
            if (result.Failed || iAccessible is null)
            {
                return null;
            }
            return new ComDisposable<Accessibility.IAccessible>(iAccessible);
        }
    }
}
