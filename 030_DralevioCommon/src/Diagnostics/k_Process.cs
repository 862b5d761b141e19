using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using Dralevio.Common.Security;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Diagnostics
{
    /// <summary>
    /// Processes in other sessions and their main windows.
    /// </summary>
    public static class k_Process
    {
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>Puts the process' main window above all non-topmost windows.</summary>
        public static bool SetMainWindowTopMost(Process ak_Process)
        {
            IntPtr lk_Window = ak_Process.MainWindowHandle;
            return lk_Window != IntPtr.Zero && SetWindowPos(lk_Window, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
        }

        /// <summary>This process' token duplicated as a primary token of the given session (the caller runs as the local system).</summary>
        internal static k_AccessToken GetSystemTokenForSession(int ai_SessionId)
        {
            using (var lk_Own = k_AccessToken.OpenCurrent(e_TokenAccess.AllAccess))
            {
                if (!WtsApi32Lib.DuplicateTokenEx((IntPtr)lk_Own, WtsApi32Lib.TOKEN_ALL_ACCESS, IntPtr.Zero, WtsApi32Lib.SecurityImpersonation, WtsApi32Lib.TokenPrimary, out IntPtr lk_Copy))
                    throw new Win32Exception();
                var lk_Token = new k_AccessToken(lk_Copy);
                if (!WtsApi32Lib.SetTokenInformation(lk_Copy, WtsApi32Lib.TokenSessionId, ref ai_SessionId, sizeof(int)))
                {
                    lk_Token.Dispose();
                    throw new Win32Exception();
                }
                return lk_Token;
            }
        }

        /// <summary>Starts the program visibly in the session with this (system) process' token.</summary>
        public static Process StartVisibleAsSystemInSession(int ai_SessionId, ProcessStartInfo ak_StartInfo)
        {
            using (var lk_Token = GetSystemTokenForSession(ai_SessionId))
                return Start(lk_Token, ak_StartInfo);
        }

        /// <summary>Starts the program visibly in the session as the session's user.</summary>
        public static Process StartVisibleInSession(int ai_SessionId, ProcessStartInfo ak_StartInfo)
        {
            using (var lk_Token = new TerminalServices.k_TerminalSession(ai_SessionId).GetUserToken())
                return Start(lk_Token, ak_StartInfo);
        }

        private static Process Start(k_AccessToken ak_Token, ProcessStartInfo ak_StartInfo)
        {
            var lr_Info = WtsApi32Lib.StartWithToken((IntPtr)ak_Token, ak_StartInfo, null);
            Kernel32Lib.CloseHandle(lr_Info.hThread);
            Kernel32Lib.CloseHandle(lr_Info.hProcess);
            return Process.GetProcessById(lr_Info.dwProcessId);
        }

        /// <summary>Waits until the process has a main window, or the time is past; true when it has one.</summary>
        public static bool WaitForMainWindow(Process ak_Process, DateTime ar_DoNotWaitAfter)
        {
            while (true)
            {
                ak_Process.Refresh();
                if (ak_Process.MainWindowHandle != IntPtr.Zero)
                    return true;
                if (ak_Process.HasExited || DateTime.Now > ar_DoNotWaitAfter)
                    return false;
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>The processor architecture of this machine.</summary>
    public class k_ProcessorInfo
    {
        private k_ProcessorInfo(Architecture ae_Architecture)
        {
            Architecture = ae_Architecture;
        }

        public Architecture Architecture { get; }

        public bool Is64BitArchitecture
        {
            get { return Architecture == Architecture.X64 || Architecture == Architecture.Arm64; }
        }

        /// <param name="ab_ProcessView">The architecture this process runs as, instead of the machine's.</param>
        public static k_ProcessorInfo GetForCurrentSystem(bool ab_ProcessView)
        {
            return new k_ProcessorInfo(ab_ProcessView ? RuntimeInformation.ProcessArchitecture : RuntimeInformation.OSArchitecture);
        }
    }

    /// <summary>
    /// Keeps the system event notifications (session, power, time) of Microsoft.Win32.SystemEvents
    /// running in this process while monitoring is on.
    /// </summary>
    public static class k_SystemEvents
    {
        private static readonly object SyncRoot = new object();
        private static bool mb_Monitoring;

        private static void OnTimeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>Starts the system event window; waits up to the timeout for it on this thread.</summary>
        public static void StartMonitoring(TimeSpan ar_Timeout)
        {
            lock (SyncRoot)
            {
                if (mb_Monitoring)
                    return;
                var lk_Start = new Thread(() => Microsoft.Win32.SystemEvents.TimeChanged += OnTimeChanged) { IsBackground = true };
                lk_Start.Start();
                lk_Start.Join(ar_Timeout);
                mb_Monitoring = true;
            }
        }

        public static void StopMonitoring(TimeSpan ar_Timeout)
        {
            lock (SyncRoot)
            {
                if (!mb_Monitoring)
                    return;
                Microsoft.Win32.SystemEvents.TimeChanged -= OnTimeChanged;
                mb_Monitoring = false;
            }
        }
    }
}
