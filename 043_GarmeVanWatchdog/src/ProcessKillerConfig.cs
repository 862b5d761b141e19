/*
 * Holds the options ProcessKiller reads; by default it does not wait, checks whether processes
 * still run, tries every close method, and lazily creates one ProcessHelpers that later calls
 * reuse.
 */
using System;
using System.Diagnostics;

namespace GarmeVan.Watchdog
{
    public class ProcessKillerConfig
    {
        public TimeSpan TimeToWaitForExit = TimeSpan.Zero;
        public bool CheckProcessIsRunning = true;
        public ProcessKillerMethods Methods = ProcessKillerMethods.All;
        public ProcessHelpers ProcessHelpers = null;
        public Action<Process> OnProcessDidNotCloseVoluntarily = null;

        public ProcessKillerConfig()
        {
        }

        internal ProcessHelpers GetProcessHelpers()
        {
            if (ProcessHelpers == null)
                ProcessHelpers = new ProcessHelpers();
            return ProcessHelpers;
        }
    }
}
