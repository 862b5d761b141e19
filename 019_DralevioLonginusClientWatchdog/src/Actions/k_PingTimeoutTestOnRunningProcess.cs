/*
 * Applies the same ping-growth check while following which process is running. On each call it
 * records the process id, taken from the pinging app or else from the rule's first process. A
 * different live process resets the baseline and the failure flag. While no process is running,
 * the call returns true unless a healthy baseline exists, and then one more ping check runs. Each
 * Execute must call UpdateProcessId exactly once, because the process comparison depends on
 * consecutive calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_PingTimeoutTestOnRunningProcess : k_ActionBase
    {
        public static string ms_ActionId = "PingTimeoutTestOnRunningProcess";

        private string ms_UniqueAppName;
        private int mi_MinPings;
        private int? mi_PreviousPings;

        /// <summary>
        /// -1 means no live process; oldProcessId holds the value from the previous call.
        /// </summary>
        private int processId = -1;
        private int oldProcessId = -1;

        /// <summary>
        /// Set by a failed ping check, and lets later calls with no process return true instead of
        /// failing again.
        /// </summary>
        private bool testFailed = false;

        public k_PingTimeoutTestOnRunningProcess()
        {
        }

        public void Initialize(IDictionary<string, string> ak_Arguments, string as_UniqueAppName, int ai_MinPings)
        {
            base.Initialize(ak_Arguments);
            ms_UniqueAppName = as_UniqueAppName;
            mi_MinPings = ai_MinPings;
            IsInitialized = true;
        }

        public override bool Execute()
        {

            // If the ping tester does not exist, add it first. Next check attempt will find it (hopefully).
            var pingingApp = Watchdog.GetPingingApp(ms_UniqueAppName);
            if (pingingApp == null)
            {
                Watchdog.AddPingingApp(ms_UniqueAppName);
                // Looked up again at once, so this call can still use the newly registered app.
                pingingApp = Watchdog.GetPingingApp(ms_UniqueAppName);
            }


            // Shifts the current id into oldProcessId before reading the new one, so the
            // properties below compare this call with the previous one.
            UpdateProcessId();
            // Ids -1 then 100, or 100 then 200, count as new; 100 then 100 does not, and 100 then
            // -1 counts as no process.
            if (NewOrAnotherProcess) {
                // A new process has started. So we forget everything that happened before...
                testFailed = false;
                mi_PreviousPings = null;
            }

            // Without a process, a prior failure or a missing baseline gives true; a healthy
            // baseline still goes through one ping check below.
            if ((testFailed || mi_PreviousPings == null) && NoProcess)
            {
                return true;
            }

            // A failed check keeps the old baseline and sets testFailed.
            if ((mi_PreviousPings != null) && (pingingApp.Pings - mi_PreviousPings.Value) < mi_MinPings) {

                // This is no success, so if the consecutive check is passed we are in failure state.
                testFailed = true;
                return false;
            }
            // Success clears the failure flag and moves the baseline to the current count.
            testFailed = false;
            mi_PreviousPings = pingingApp.Pings;
            return true;
        }

        private void UpdateProcessId() {
            oldProcessId = processId;

            processId = GetProcessId();
        }

        private bool NoProcess
        {
            get { return processId == -1; }
        }

        private bool SameProcess
        {
            get
            {
                return (oldProcessId == processId);
            }
        }

        private bool NewOrAnotherProcess
        {
            get
            {
                return (processId != -1 && (processId != oldProcessId));
            }
        }

        private int GetProcessId()
        {
            var pingingApp = Watchdog.GetPingingApp(ms_UniqueAppName);

            int id;
            // The pinging app's process is preferred; the rule's first process is tried only when
            // the app has no live process.
            if ((pingingApp != null && TryGetProcessId(pingingApp.Process, out id)) || TryGetProcessId(Rule.Processes.FirstOrDefault(), out id))
            {
                return id;
            }

            return -1;
        }

        private bool TryGetProcessId(System.Diagnostics.Process pr, out int id)
        {
            // Zero is only a placeholder; callers use id only when the method returns true.
            id = 0;
            try
            {
                // A process that has exited counts as none, so its id is never reported.
                if ((pr != null) && !pr.HasExited)
                {
                    id = pr.Id;
                    return true;
                }
            }
            catch(Exception)
            {
                // Suppress exceptions raised when process is not found or has terminated.
            }
            // Any exception while checking the process also counts as no live process.
            return false;
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            //
            // Get and check arguments
            string ls_PASName;
            if (!ak_Arguments.TryGetValue("UniqueAppName", out ls_PASName))
            {
                throw new ArgumentException("Argument \"ProgramName\" missing.");
            }

            string ls_MinPings;
            if (!ak_Arguments.TryGetValue("MinPings", out ls_MinPings))
            {
                throw new ArgumentException("Argument \"MinPings\" missing.");
            }
            int li_MinPings;
            // MinPings must be an integer; zero or less lets every ping comparison pass.
            if (!int.TryParse(ls_MinPings, out li_MinPings))
            {
                throw new ArgumentException("Could not parse argument \"MinPings\" as integer. Argument was: " + ls_MinPings);
            }

            //
            // Load into object
            Initialize(ak_Arguments, ls_PASName, li_MinPings);
        }

        public override void Suspend(TimeSpan ak_Interval)
        {
            base.Suspend(ak_Interval);
            // Only the baseline is cleared; testFailed and the process ids survive the suspension.
            mi_PreviousPings = null;
        }

    } // class k_PingTimeoutTestOnRunningProcess
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
