/*
 * Action that starts a configured program in the console session through IProcessHelper. It can
 * add the new process to the rule and raise its main window to topmost, then waits out a startup
 * time. The string-argument Initialize parses settings and feeds the typed overloads, which build
 * the ProcessStartInfo. Execute, Arguments and StartProcess rely on that object, so Initialize
 * must run first. Execute reports failures as false instead of throwing, and its finally block
 * decides who disposes the started Process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft;
using NLog;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_StartProgramAction : k_ActionBase
    {
        private static readonly Logger Log = LogManager.GetLogger("Watchdog.StartProgramAction");
        /// <summary>
        /// Null until Initialize; its FileName holds the path as returned by FilterPath.
        /// </summary>
        protected ProcessStartInfo mk_StartInfo;
        protected int mi_StartupTimeInMs;
        /// <summary>
        /// When true, the started process is handed to the rule; when false, Execute disposes it.
        /// </summary>
        protected bool mb_AddProcessesToRule;
        protected bool mb_StartTopMost;
        protected bool mb_StartAsSystem;
        protected readonly IProcessHelper processHelper;

        /// <summary>
        /// For a 32-bit process on a 64-bit processor, WOW64 redirects System32 to the 32-bit
        /// system folder. Paths under the system directory are therefore rewritten to
        /// %SystemRoot%\sysnative\ so the native file is started. Example: with SystemRoot
        /// C:\Windows, C:\Windows\System32\notepad.exe becomes C:\Windows\sysnative\notepad.exe.
        /// Other paths come back with environment variables expanded; outside WOW64, nothing is
        /// expanded.
        /// </summary>
        private string FilterPath(string as_FileName)
        {
            if (as_FileName == null || !processHelper.IsCurrentProcess32BitOn64BitProcessor())
                return as_FileName;

            as_FileName = Environment.ExpandEnvironmentVariables(as_FileName);

            var ls_SystemDir = Environment.SystemDirectory;
            // The trailing separator keeps the prefix test from matching a sibling folder whose
            // name merely starts the same way, and leaves no leading separator after Substring.
            if ((ls_SystemDir.Length > 0) && ls_SystemDir[ls_SystemDir.Length - 1] != Path.DirectorySeparatorChar)
                ls_SystemDir += Path.DirectorySeparatorChar;

            if (as_FileName.StartsWith(ls_SystemDir, StringComparison.OrdinalIgnoreCase))
                as_FileName = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\sysnative\") + as_FileName.Substring(ls_SystemDir.Length);

            return as_FileName;
        }

        public static string ActionId => "StartProgram";

        public k_StartProgramAction(IProcessHelper processHelper)
        {
            Requires.NotNull(processHelper, nameof(processHelper));
            this.processHelper = processHelper;
        }
        /// <summary>
        /// Shorthand that starts the program normal-sized, not topmost and not as system.
        /// </summary>
        public void Initialize(IDictionary<string, string> ak_Arguments, string as_FileName, string as_WorkingDirectory, string as_Arguments, TimeSpan ar_StartupTime, bool ab_AddProcessesToRule)
        {
            Initialize(ak_Arguments, as_FileName, as_WorkingDirectory, as_Arguments, ar_StartupTime, ab_AddProcessesToRule, false, false, false);
        }

        public void Initialize(IDictionary<string, string> ak_Arguments, string as_FileName, string as_WorkingDirectory, string as_Arguments, TimeSpan ar_StartupTime, bool ab_AddProcessesToRule, bool ab_StartMaximized, bool ab_StartTopMost, bool ab_StartAsSystem)
        {
            base.Initialize(ak_Arguments);
            mk_StartInfo = new ProcessStartInfo(FilterPath(as_FileName), as_Arguments)
            {
                WorkingDirectory = as_WorkingDirectory,
                WindowStyle = ab_StartMaximized ? ProcessWindowStyle.Maximized : ProcessWindowStyle.Normal
            };
            // Stored as whole milliseconds.
            mi_StartupTimeInMs = (int)ar_StartupTime.TotalMilliseconds;
            mb_AddProcessesToRule = ab_AddProcessesToRule;
            mb_StartTopMost = ab_StartTopMost;
            mb_StartAsSystem = ab_StartAsSystem;
            IsInitialized = true;
        }

        /// <summary>
        /// Reads or replaces the command-line arguments after Initialize; both accessors throw
        /// InvalidOperationException before it.
        /// </summary>
        public string Arguments
        {
            get
            {
                if (mk_StartInfo == null)
                    throw new InvalidOperationException("Action is not initialized");
                return mk_StartInfo.Arguments;
            }
            set
            {
                if (mk_StartInfo == null)
                    throw new InvalidOperationException("Action is not initialized");
                mk_StartInfo.Arguments = value;
            }
        }

        public ProcessStartInfo StartInfo => mk_StartInfo;

        protected virtual Process StartProcess()
        {
            try
            {
                return processHelper.StartVisibleInConsoleSession(mb_StartAsSystem, mk_StartInfo);
            }
            catch (Exception r_Ex)
            {
                Log.Trace(r_Ex, "Failed to start the process: {0}. Exception: {1}", mk_StartInfo.FileName, r_Ex.Message);
                // Rethrows after logging, so the outer handler in Execute turns the failure into
                // false.
                throw;
            }
        }

        /// <summary>
        /// Waits until utcWaitTill for a main window, then makes it topmost; either failure becomes
        /// a Win32Exception carrying the last Win32 error code. A process that has already exited
        /// is skipped without error.
        /// </summary>
        protected virtual void MakeWindowTopMost(Process ak_StartedProcess, DateTime utcWaitTill)
        {
            if (ak_StartedProcess.HasExited)
                return;
            if (!processHelper.WaitForMainWindow(ak_StartedProcess, utcWaitTill))
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                throw new System.ComponentModel.Win32Exception(lastWin32Error, "Unable to find process window for " + ak_StartedProcess);
            }
            if (!processHelper.SetMainWindowTopMost(ak_StartedProcess))
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                throw new System.ComponentModel.Win32Exception(lastWin32Error, "Unable to set process window topmost for " + ak_StartedProcess);
            }
        }

        public override bool Execute()
        {
            Process r_StartedProcess = null;
            try
            {
                r_StartedProcess = StartProcess();
                if (r_StartedProcess == null)
                {
                    Log.Trace("Failed to start \"{0}\" for rule \"{1}\".", mk_StartInfo.FileName, SafeRuleName);
                    return false;
                }
                if (mb_AddProcessesToRule)
                {
                    Log.Trace("Started \"{0}\" for rule \"{1}\" and added it to the rules process list.", mk_StartInfo.FileName, SafeRuleName);
                    // From here the rule holds the process, so the finally block does not dispose
                    // it.
                    Rule.AddProcess(r_StartedProcess);
                }
                else
                    Log.Trace("Started \"{0}\" for rule \"{1}\".", mk_StartInfo.FileName, SafeRuleName);

                var r_Now = DateTime.UtcNow;
                var r_WaitTill = r_Now.AddMilliseconds(mi_StartupTimeInMs);
                // A failure to raise the window is logged at Debug and does not fail the action.
                if (mb_StartTopMost)
                    try
                    {
                        MakeWindowTopMost(r_StartedProcess, r_WaitTill);

                    }
                    catch (Exception r_Ex)
                    {
                        Log.Debug(r_Ex, "Exception setting window to topmost: {0}", r_Ex.Message);
                    }

                // Sleeps only for what is left of the startup time, so the window wait counts
                // toward it. Example: StartupTimeInMs 5000 and a topmost wait of 2000 ms leave
                // about 3000 ms of sleep. A wait that ran past the deadline gives a negative value
                // and no sleep.
                var r_SleepTime = (int)((r_WaitTill.Ticks - DateTime.UtcNow.Ticks) / TimeSpan.TicksPerMillisecond);
                if (r_SleepTime > 0)
                    Thread.Sleep(r_SleepTime);
                return true;
            }
            catch (Exception r_Ex)
            {
                Log.Warn(r_Ex, "Failed to start \'{0}\' with exception: {1}", mk_StartInfo.FileName, r_Ex.Message);
                return false;
            }
            finally
            {
                // Disposes only the local handle of a process the rule does not keep; the program
                // itself keeps running.
                if (!mb_AddProcessesToRule && r_StartedProcess != null)
                    r_StartedProcess.Dispose();
            }
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            if (!ak_Arguments.TryGetValue("FileName", out var ls_FileName))
                throw new ArgumentException("Argument \"FileName\" is missing");
            // WorkingDirectory is optional and stays null when absent; Arguments defaults to an
            // empty string.
            ak_Arguments.TryGetValue("WorkingDirectory", out var ls_WorkingDirectory);
            if (!ak_Arguments.TryGetValue("Arguments", out var ls_Arguments))
                ls_Arguments = string.Empty;
            // IsMainProcess decides whether the started process joins the rule. Like
            // StartMaximized and StartTopMost, it is true when the key is present with an empty
            // value or any casing of "true", such as "TRUE". It is false when the key is absent or
            // the value is something like "yes".
            var lb_IsMainProcess = ak_Arguments.TryGetValue("IsMainProcess", out var ls_IsMainProcess) && (string.IsNullOrEmpty(ls_IsMainProcess) || ls_IsMainProcess.ToLowerInvariant() == "true");
            if (!ak_Arguments.TryGetValue("StartupTimeInMs", out var ls_StartupTimeInMs))
                throw new ArgumentException("Argument \"StartupTimeInMs\" is missing.");
            if (!int.TryParse(ls_StartupTimeInMs, out var li_StartupTimeInMs))
                throw new ArgumentException($"Could not parse argument \"StartupTimeInMs\" as integer. Argument was: {ls_StartupTimeInMs}");
            bool lb_StartMaximized = false;
            if (ak_Arguments.TryGetValue("StartMaximized", out var ls_StartMaximized) 
                && (string.IsNullOrEmpty(ls_StartMaximized) || ls_StartMaximized.ToLowerInvariant() == "true"))
                lb_StartMaximized = true;

            bool lb_StartTopMost = false;
            if (ak_Arguments.TryGetValue("StartTopMost", out var ls_StartTopmost) && (string.IsNullOrEmpty(ls_StartTopmost) || ls_StartTopmost.ToLowerInvariant() == "true"))
                lb_StartTopMost = true;

            // This path never requests starting as system; only the typed Initialize can set it.
            var lb_StartAsSystem = false;

            Initialize(ak_Arguments, ls_FileName, ls_WorkingDirectory, ls_Arguments, TimeSpan.FromMilliseconds(li_StartupTimeInMs), lb_IsMainProcess, lb_StartMaximized, lb_StartTopMost, lb_StartAsSystem);
        }
    }
}
