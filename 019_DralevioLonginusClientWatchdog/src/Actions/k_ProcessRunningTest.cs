/*
 * Test action that prunes exited processes from its rule and returns false when none remain. It
 * needs no arguments, so it marks itself initialized in the constructor.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_ProcessRunningTest : k_ActionBase
    {
        public static string ms_ActionId = "ProcessRunningTest";

        private static readonly Logger Log = LogManager.GetLogger("Watchdog.ProcessRunningTest");

        public k_ProcessRunningTest()
        {
            IsInitialized = true;
        }

        public override bool Execute()
        {
            // An empty process list fails at once, before any pruning.
            if (Rule.ProcessCount == 0)
                return false;

            var processesToRemove = new List<Process>();
            foreach (Process process in Rule.Processes)
            {
                try
                {
                    if (process.HasExited)
                    {
                        processesToRemove.Add(process);
                        Log.Trace("Found a process that exited: Process {0} will be removed from the process list of rule \"{1}\".", process.Id, SafeRuleName);
                        process.Dispose();
                    }
                }
                catch
                {
                    // HasExited throws when the Process object has no associated process. Such
                    // entries are treated like exited ones, and a failing Dispose is ignored.
                    processesToRemove.Add(process);
                    Log.Trace("Found a process that is not associated with the object: Process will be removed from the process list of rule \"{0}\".", SafeRuleName);
                    try
                    {
                        process.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            foreach (Process process in processesToRemove)
            {
                Rule.RemoveProcess(process);
            }
            // Fails when pruning removed the last process, for example when both of two processes
            // have exited.
            if (Rule.ProcessCount == 0)
            {
                Log.Trace("Did not find any running process for rule \"{0}\"", SafeRuleName);
                return false;
            }
            return true;
        }
    }
}
