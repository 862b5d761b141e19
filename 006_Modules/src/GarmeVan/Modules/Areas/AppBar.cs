/*
 * Registers a hidden native message window as a Windows shell application bar and turns the
 * shell's position-changed notifications into the AppBarPositionOrSizeChanged event. The
 * constructor creates the window first, because registering the callback message and adding the
 * bar both need its handle. MessageWindow forwards every message it receives to
 * HandleWindowMessage, which raises the event only for the registered callback carrying
 * ABN_POSCHANGED. Dispose destroys the window handle and then sends the removal message for it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Areas
{
    public class AppBar : IDisposable
    {
        /// <summary>
        /// Handle of the message window; it identifies this bar in each SHAppBarMessage call.
        /// </summary>
        private readonly HWND hwnd;
        /// <summary>
        /// Message id from RegisterWindowMessage that the shell uses when it sends this bar its
        /// notifications.
        /// </summary>
        private readonly uint CallbackMessageUint;
        private readonly MessageWindow nativeAppBarWindow;
        private AppBarPositionOrSizeChangedEventHandler AppBarPositionOrSizeChangedEvent;

        public AppBar()
        {
            this.nativeAppBarWindow = new MessageWindow(this);
            this.hwnd = (HWND)this.nativeAppBarWindow.Handle;
            this.CallbackMessageUint = this.RegisterCallbackMessageAndAddAppBar();
        }

        /// <summary>
        /// Add and remove swap the delegate with a compare-and-exchange loop and retry when another
        /// thread changed the field in between, so concurrent subscriptions are not lost.
        /// </summary>
        public event AppBarPositionOrSizeChangedEventHandler AppBarPositionOrSizeChanged
        {
            add
            {
                AppBarPositionOrSizeChangedEventHandler positionOrSizeChangedEventHandler = this.AppBarPositionOrSizeChangedEvent;
                AppBarPositionOrSizeChangedEventHandler comparand;

                do
                {
                    comparand = positionOrSizeChangedEventHandler;
                    AppBarPositionOrSizeChangedEventHandler updated;

                    updated = (AppBarPositionOrSizeChangedEventHandler)Delegate.Combine(comparand, value);
                    positionOrSizeChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref AppBarPositionOrSizeChangedEvent, updated, comparand);
                } while (positionOrSizeChangedEventHandler != comparand);
            }
            remove
            {
                AppBarPositionOrSizeChangedEventHandler positionOrSizeChangedEventHandler = this.AppBarPositionOrSizeChangedEvent;
                AppBarPositionOrSizeChangedEventHandler comparand;

                do
                {
                    comparand = positionOrSizeChangedEventHandler;
                    AppBarPositionOrSizeChangedEventHandler updated;
                    updated = (AppBarPositionOrSizeChangedEventHandler)Delegate.Remove(comparand, value);
                    positionOrSizeChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref AppBarPositionOrSizeChangedEvent, updated, comparand);
                }
                while (positionOrSizeChangedEventHandler != comparand);
            }
        }

        /// <summary>
        /// Only the registered callback message with wParam equal to ABN_POSCHANGED raises the
        /// event; other notification codes and all other window messages are ignored.
        /// </summary>
        public void HandleWindowMessage(int message, IntPtr wParam)
        {
            if (message != this.CallbackMessageUint || wParam != (IntPtr)(int)ABNotify.ABN_POSCHANGED)
            {
                return;
            }

            this.AppBarPositionOrSizeChangedEvent?.Invoke();
        }

        private uint RegisterCallbackMessageAndAddAppBar()
        {
            // APPBARDATA must carry its own size in cbSize before it is passed to SHAppBarMessage.
            Shell32.APPBARDATA abd = default;
            abd.cbSize = (uint)Marshal.SizeOf(abd);
            abd.hWnd = this.hwnd;
            uint callbackMessage = User32.RegisterWindowMessage($"APPBAR_MESSAGE_CALLBACK_{new Guid()}");
            abd.uCallbackMessage = callbackMessage;
            // ABM_NEW registers the window as an app bar and tells the shell which message id to
            // use for its notifications.
            Shell32.SHAppBarMessage(Shell32.ABM.ABM_NEW, ref abd);
            return callbackMessage;
        }

        private void RemoveAppBar()
        {
            Shell32.APPBARDATA abd = default;
            abd.cbSize = (uint)Marshal.SizeOf(abd);
            abd.hWnd = this.hwnd;
            Shell32.SHAppBarMessage(Shell32.ABM.ABM_REMOVE, ref abd);
        }
        public void Dispose()
        {
            this.nativeAppBarWindow?.DestroyHandle();
            this.RemoveAppBar();
        }

        /// <summary>
        /// Values run from zero in the same order as the shell's ABN_ notification codes, which
        /// HandleWindowMessage compares against wParam, so the order must not change.
        /// </summary>
        public enum ABNotify
        {
            ABN_STATECHANGE,
            ABN_POSCHANGED,
            ABN_FULLSCREENAPP,
            ABN_WINDOWARRANGE,
        }

        private sealed class MessageWindow : NativeWindow
        {
            private readonly AppBar appBar;

            public MessageWindow(AppBar appBar)
            {
                this.appBar = appBar;
                // Creating the handle here, inside AppBar's constructor, lets AppBar read Handle
                // right after constructing this window.
                this.CreateHandle(new CreateParams());
            }

            /// <summary>
            /// Each message goes to the owning AppBar first and then to default processing.
            /// </summary>
            protected override void WndProc(ref Message windowMessage)
            {
                this.appBar?.HandleWindowMessage(windowMessage.Msg, windowMessage.WParam);
                base.WndProc(ref windowMessage);
            }
        }
    }
}
