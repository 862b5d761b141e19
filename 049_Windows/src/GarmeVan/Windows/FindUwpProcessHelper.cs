using System;
using System.Diagnostics;
using System.Linq;
using NativeWin32;
using GarmeVan.Common;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Windows
{
    /// <summary>
    ///     Helper for finding a running UWP process.
    /// </summary>
    public class FindUwpProcessHelper
    {
        private readonly HWND m_HostWindowHandle;
        private Process m_ProcessFound;
        private HWND m_UwpWindowHandle;
        private bool m_WasCheckedAlready;

        /// <summary>
        ///     Ctor
        /// </summary>
        /// <param name="hostWindowHandle">
        ///     Any window handle of the current host process which has child windows.
        ///     Most likely this will be the root window of the current host process (no parent window).
        /// </param>
        public FindUwpProcessHelper( HWND hostWindowHandle ) {
            m_HostWindowHandle = hostWindowHandle;
        }

        /// <summary>
        ///     Provides the root window handle of the UWP process, <see cref="HWND.NULL"/> otherwise.
        /// </summary>
        public HWND UwpWindowHandle {
            get {
                if (UwpProcess != null) {
                    return m_UwpWindowHandle;
                }

                return HWND.NULL;
            }
        }

        /// <summary>
        ///     Is hosting a UWP process window.
        /// </summary>
        /// <remarks>
        ///     The window class name of the host is "ApplicationFrameWindow".
        /// </remarks>
        public bool IsUwpProcessHost => NativeMethods.GetClassName(m_HostWindowHandle) == "ApplicationFrameWindow";

        /// <summary>
        ///     Is an UWP process running whose main window is child window of the host process.
        /// </summary>
        public bool IsUwpProcessRunning => UwpProcess != null;

        /// <summary>
        ///     The UWP process if any, otherwise <see langword="null" />.
        /// </summary>
        public Process UwpProcess {
            get {
                if (m_WasCheckedAlready) {
                    return m_ProcessFound;
                }
                else {
                    m_WasCheckedAlready = true;
                    // UWP application host
                    int applicationFrameHostProcessId;
                    using (var disposableProcesses = Process.GetProcessesByName("ApplicationFrameHost").ToMultiDisposable()) {
                        applicationFrameHostProcessId = disposableProcesses.FirstOrDefault()?.Id ?? 0;
                    }
                    EnumChildWindows(m_HostWindowHandle, (x, _) => {
                        uint windowProcessId = NativeMethods.GetWindowProcessId(x);
                        if (windowProcessId != applicationFrameHostProcessId) {
                            m_ProcessFound = Process.GetProcessById((int)windowProcessId);
                            m_UwpWindowHandle = x;
                            return false;
                        }
                        return true;
                    }, IntPtr.Zero);

                    return m_ProcessFound;
                }
            }
        }
    }
}
