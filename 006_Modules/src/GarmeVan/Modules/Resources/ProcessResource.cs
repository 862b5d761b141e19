/*
 * Ties a resource to an operating-system process with the id "process:" plus the pid; the resource
 * removes itself when the process exits and releases the process handle on dispose.
 */
using JsonRPC;
using GarmeVan.Common.Processes;
using GarmeVan.Modules.Contracts.Resources;
using System.Diagnostics;

namespace GarmeVan.Modules.Resources
{
    public class ProcessResource : Resource
    {
        public ProcessResource(int pid) : base($"process:{pid}")
        {
            processId = pid;
            // Process.GetProcessById throws if no process with this pid is running, so
            // construction fails for a dead pid.
            process = Process.GetProcessById(pid);
            process.RegisterOnExited(Process_OnExited);
        }

        private void Process_OnExited()
        {
            _ = Remove();
        }

        public int ProcessId => processId;

        public override void Dispose()
        {
            base.Dispose();

            // Dispose can be reached more than once, also from the removal continuation; the lock
            // and the null assignment keep the handle from being released twice.
            lock (processSyncRoot)
            {
                process?.Dispose();
                process = null;
            }
        }

        private Process process;

        private readonly int processId;
        private readonly object processSyncRoot = new object();
    }
}
