/*
 * Shuts down processes in three stages: a polite close request chosen by the config's method
 * flags, an optional wait bounded by one shared deadline, then a forced terminate of whatever
 * still runs. Exit checks and termination go through the config's ProcessHelpers, while window and
 * console requests call Win32 through Vanara. Per-process failures are swallowed so the remaining
 * processes are still handled.
 */
using GarmeVan.Common.Processes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace GarmeVan.Watchdog
{
    public static class ProcessKiller
    {
        public static void KillProcess(Process process, ProcessKillerConfig config)
        {
            KillProcesses(new Process[] { process }, config);
        }
        public static void KillProcesses(Process[] processes, ProcessKillerConfig config)
        {
            foreach (var p in processes)
            {
                RespondCloseMessageHwnd(p, config);
            }

            // A zero wait goes straight to forced termination, though a console close may already
            // have waited inside RespondCloseMessageHwnd.
            if (config.TimeToWaitForExit != TimeSpan.Zero)
            {
                // One deadline is shared by all processes: with a 5 s wait, if the first takes 3 s
                // to exit the second gets at most 2 s, and once the deadline passes Math.Max
                // clamps the timeout to 0 so WaitForExit only polls.
                var timeToWait = DateTime.UtcNow.AddMilliseconds(config.TimeToWaitForExit.TotalMilliseconds);
                foreach (var p in processes)
                {
                    try
                    {
                        if (config.GetProcessHelpers().HasExited.HasExited(p))
                            continue;
                        p.WaitForExit((int)Math.Max(0, timeToWait.Subtract(DateTime.UtcNow).TotalMilliseconds));
                    }
                    catch { }
                }
            }

            ForceProcessStopMessage(processes, config, true);
        }

        #region Helpers

        private static void ForceProcessStopMessage(Process[] processes, ProcessKillerConfig config, bool forceKill)
        {
            foreach (var p in processes)
            {
                try
                {
                    // With CheckProcessIsRunning false, every process is terminated and the
                    // callback is never raised, even for one that already exited.
                    if (config.CheckProcessIsRunning && config.GetProcessHelpers().HasExited.HasExited(p))
                        continue;
                    if (config.CheckProcessIsRunning && forceKill)
                        config.OnProcessDidNotCloseVoluntarily?.Invoke(p);
                    config.GetProcessHelpers().Terminate.Terminate(p);
                }
                catch { }
            }
        }

        private static bool RespondCloseMessageHwnd(Process p, ProcessKillerConfig config)
        {
            // Only exactly KillProcess, not a mix that contains it, skips all polite methods;
            // forceKill false keeps the did-not-close callback from firing for this deliberate
            // kill.
            if (config.Methods == ProcessKillerMethods.KillProcess)
            {
                ForceProcessStopMessage(new Process[] { p }, config, false);
                return true;
            }

            // The methods are tried in this order and the first that reports success ends the
            // attempt, so a successful main-window close skips the other two.
            if ((config.Methods & ProcessKillerMethods.CloseMainWindow) == ProcessKillerMethods.CloseMainWindow && MainWindowCloseMessageHwnd(p, config))
                return true;

            if ((config.Methods & ProcessKillerMethods.CloseConsoleSession) == ProcessKillerMethods.CloseConsoleSession && ConsoleSessionCloseMessageHwnd(p, config))
                return true;

            if ((config.Methods & ProcessKillerMethods.CloseAllWindows) == ProcessKillerMethods.CloseAllWindows && CloseMessageHwnd(p, config))
                return true;

            return false;
        }

        private static List<HWND> GetChildWindows(HWND parent)
        {
            List<HWND> childWindows = new List<HWND>();
            // The list reaches the native callback as an LPARAM through this GCHandle, which the
            // callback turns back into the list; freeing it in finally releases the handle even if
            // enumeration throws.
            GCHandle childWindowsHandle = GCHandle.Alloc(childWindows);
            try
            {
                User32.EnumWindowsProc childProc = (hwnd, param) =>
                {
                    var iHandle = GCHandle.FromIntPtr(param);
                    if (!(iHandle.Target is List<HWND> list))
                        throw new InvalidCastException("GCHandle Target couldn't be cast as List<HWND>");
                    list.Add(hwnd);
                    return true;
                };
                User32.EnumChildWindows(parent, childProc, GCHandle.ToIntPtr(childWindowsHandle));
            }
            finally
            {
                if (childWindowsHandle.IsAllocated)
                    childWindowsHandle.Free();
            }
            return childWindows;
        }

        private static List<HWND> GetProcessWindowHandles(int processId)
        {
            // With HWND.NULL as parent the enumeration is not limited to one process, so each
            // window is kept only if its creating process id matches.
            List<HWND> windowHandles = GetChildWindows(HWND.NULL);
            List<HWND> returnValue = new List<HWND>();
            foreach (var hwnd in windowHandles)
            {
                User32.GetWindowThreadProcessId(hwnd, out uint curProcId);
                if (curProcId != processId)
                    continue;
                returnValue.Add(hwnd);
            }
            return returnValue;
        }

        private static bool CloseMessageHwnd(Process p, ProcessKillerConfig config)
        {
            if (null == p)
                return true;
            try
            {
                if (config.GetProcessHelpers().HasExited.HasExited(p))
                    return true;

                var windowHandles = GetProcessWindowHandles(p.Id);
                foreach (var hWnd in windowHandles)
                {
                    // PostMessage only queues WM_CLOSE without waiting, so this returns false even
                    // after posting and the later wait and forced stop decide the outcome.
                    User32.PostMessage(hWnd, (uint)User32.WindowMessage.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch { }
            return false;
        }
        private static bool ConsoleSessionCloseMessageHwnd(Process p, ProcessKillerConfig config)
        {
            if (null == p)
                return true;
            try
            {
                if (config.GetProcessHelpers().HasExited.HasExited(p))
                    return true;

                // A process can be attached to only one console, so the watchdog detaches from its
                // own before attaching to the target's.
                Kernel32.FreeConsole();
                if (Kernel32.AttachConsole((uint)p.Id))
                {
                    // A null handler with true makes this process ignore Ctrl+C, so the event it
                    // raises next does not end the watchdog too; the call after FreeConsole undoes
                    // it.
                    Kernel32.SetConsoleCtrlHandler(null, true);

                    // Process group 0 sends Ctrl+C to every process sharing the attached console,
                    // not only to p.
                    Kernel32.GenerateConsoleCtrlEvent(Kernel32.CTRL_EVENT.CTRL_C_EVENT, 0);
                    // Success is reported once the attach worked, whether or not p exits within
                    // this wait; a zero TimeToWaitForExit returns at once.
                    p.WaitForExit((int)config.TimeToWaitForExit.TotalMilliseconds);
                    
                    Kernel32.FreeConsole();
                    Kernel32.SetConsoleCtrlHandler(null, false);
                    return true;
                }
            }
            catch { }
            return false;
        }

        private static bool MainWindowCloseMessageHwnd(Process p, ProcessKillerConfig config)
        {
            if (null == p)
                return true;
            try
            {
                if (config.GetProcessHelpers().HasExited.HasExited(p))
                    return true;
                // CloseMainWindow returns false when there is no main window or the message could
                // not be sent, which lets the next method be tried.
                return p.CloseMainWindow();
            }
            catch { }
            return false;
        }

        #endregion
    }
}
