/*
 * Narrows the base watcher to the child processes of one parent, accepting a process only if its
 * recorded parent id matches and the parent still passes the IsEqual check against the id stored
 * at construction.
 */
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Processes;
using System.Diagnostics;

namespace GarmeVan.Watchdog.ProcessWatcher
{
    internal class ChildProcessesWatcher : ProcessesWatcherBase
    {
        private readonly int _parentProcessId;
        private readonly Process _parentProcess;
        /// <summary>
        /// Latches false: once the parent check fails or throws, no process is accepted again,
        /// since a matching parent id alone does not show the original parent still exists.
        /// </summary>
        private bool _considerProcessTreeIntact = true;
        private readonly bool _comparePidOnly = false;
        
        public ChildProcessesWatcher(Process parentProcess, ProcessHelpers processHelpers, bool comparePidOnly = false) : base(processHelpers)
        {
            _parentProcessId = parentProcess.Id;
            _parentProcess = parentProcess;
            _comparePidOnly = comparePidOnly;
        }

        private bool CheckProcessTreeIntact()
        {
            if (!_considerProcessTreeIntact)
                return false;
            try
            {
                _considerProcessTreeIntact = _parentProcess.IsEqual(_parentProcessId, _comparePidOnly);
                return _considerProcessTreeIntact;
            }
            catch
            {
                return _considerProcessTreeIntact = false;
            }
        }

        protected override Process[] FindRelevantProcesses()
        {
            return ProcessHelpers.FindChildProcesses.FindChildProcesses((uint)_parentProcessId);
        }

        protected override bool CanUseProcess(ProcessInfo processInfo)
        {
            if (!_considerProcessTreeIntact)
                return false;
            // The parent is rechecked for each matching process rather than once, so a parent that
            // goes away mid-scan stops later matches.
            if (processInfo.ParentProcessId == _parentProcessId)
                return CheckProcessTreeIntact();
            return false;
        }

    }
}
