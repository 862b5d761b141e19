using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using GarmeVan.Common.Module.Dispatchers;

using Vanara.PInvoke;

namespace GarmeVan.Common.Module
{
    /// <summary>
    /// The shared window, which is used to inform GarmeVan about the new
    /// started GarmeVan instance.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal sealed class SharedWindow : IDisposable
    {
        /// <summary>
        /// The dispatcher
        /// </summary>
        private readonly SharedWindowDispatcher _dispatcher;

        /// <summary>
        /// The native window instance
        /// </summary>
        private SharedWindowNativeWindow _nativeWindow;

        /// <summary>
        /// The task completion source for the messages from GarmeVan
        /// </summary>
        private readonly TaskCompletionSource<uint> _tcs = new TaskCompletionSource<uint>(TaskCreationOptions.RunContinuationsAsynchronously);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SharedWindow"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="Win32Exception"></exception>
        public SharedWindow()
        {
            _dispatcher = SharedDispatchers.GetSharedWindowDispatcher(GarmeVan.Common.Module.Constants.NewInstanceSharedWindowMutex, GarmeVan.Common.Module.Constants.NewInstanceNonceMutex);
            try
            {
                // must correspond to GarmeVan.Common.Module.Constants.NewInstanceSharedWindowTitle
                _dispatcher.Invoke(() => _nativeWindow = new SharedWindowNativeWindow(_tcs), "SW");
            }
            catch
            {
                _dispatcher.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Waits for the specified process identifier to inform us.
        /// </summary>
        /// <param name="expectedProcessId">The expected process identifier.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public async Task WaitAsync(uint expectedProcessId, TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource())
            {
                if (await Task.WhenAny(_tcs.Task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false) != _tcs.Task)
                {
                    throw new TimeoutException(MessageStrings.Service_SharedWindow_Waited_too_long_for_messages);
                }
                else
                {
                    cts.Cancel();
                }
            }
            var processId = await _tcs.Task.ConfigureAwait(false);
            // we don't expect 0 as processId value; the message can be emitted by any process,
            // so we need to check that it was sent by the expected process.
            if (expectedProcessId == 0 || processId != expectedProcessId)
            {
                throw new InvalidOperationException(MessageStrings.Service_SharedWindow_Wrong_process_terminating);
            }
        }

        public void Dispose()
        {
            _tcs.TrySetCanceled();
            try
            {
                _dispatcher.Invoke(() =>
                {
                    _nativeWindow?.DestroyHandle();
                    _nativeWindow = null;
                }, "SW");
            }
            finally
            {
                _dispatcher.Dispose();
            }
        }

        /// <summary>
        /// The shared window native window class
        /// </summary>
        private sealed class SharedWindowNativeWindow : NativeWindow
        {
            /// <summary>
            /// The private message identifier
            /// </summary>
            private readonly uint _privateMessage;

            /// <summary>
            /// The task completion source
            /// </summary>
            private readonly TaskCompletionSource<uint> _tcs;

            /// <summary>
            /// Initializes a new instance of the <see cref="SharedWindowNativeWindow"/> class.
            /// </summary>
            /// <param name="tcs">The task completion source.</param>
            /// <exception cref="Win32Exception"></exception>
            public SharedWindowNativeWindow(TaskCompletionSource<uint> tcs)
            {
                _privateMessage = User32.RegisterWindowMessage(Constants.GarmeVan.SharedWindow.SYSTEM_IDENTIFICATION_MESSAGE_NAME);
                _tcs = tcs;
                if (_privateMessage == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // according to https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-createwindowexw
                // this window should not be visible and the name should not be used to identify this window.
                // So we don't worry about possible race conditions.
                this.CreateHandle(new CreateParams()
                {
                    // non-empty caption, so that we can send the message to this window, but no need for visibility
                    Caption = "NATIVE",

                    // popup window without visibility
                    Style = unchecked((int)(User32.WindowStyles.WS_POPUP))
                });

                var changeFilterStructure = new User32.CHANGEFILTERSTRUCT
                {
                    cbSize = (uint)Marshal.SizeOf<User32.CHANGEFILTERSTRUCT>()
                };
                if (!User32.ChangeWindowMessageFilterEx(Handle, _privateMessage, User32.MessageFilterExAction.MSGFLT_ALLOW, ref changeFilterStructure))
                {
                    var lastError = Marshal.GetLastWin32Error();
                    this.DestroyHandle();
                    throw new Win32Exception(lastError);
                }
            }

            /// <summary>
            /// Invokes the default window procedure associated with this window. This is a useful function to insert in your derived class's WndProc method call its methods.
            /// </summary>
            /// <param name="m">A Windows Message to process.</param>
            /// <filterpriority>2</filterpriority>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == _privateMessage)
                {
                    var foundWindow = User32.FindWindow(Constants.GarmeVan.SharedWindow.CLASS_NAME, string.Empty);
                    var processId = NativeWin32.NativeMethods.GetWindowProcessId(foundWindow);
                    if (foundWindow != HWND.NULL && processId != 0)
                    {
                        _tcs.TrySetResult(processId);
                    }
                }
                base.WndProc(ref m);
            }
        }
    }
}
