/*
 * Picks out the processes to watch: those whose name or executable path match one of the
 * configured program entries, with the watchdog's own process always left out. The constructor
 * drops entries whose Module and Name are both empty strings. When SelfWillRelaunch is set, it
 * adds an entry for the watchdog's own executable path, so another process started from that file
 * is matched while the current id stays excluded. FindRelevantProcesses scans every running
 * process once, and CanUseProcess applies the same test to processes reported later by the base
 * class.
 */
using System.Diagnostics;
using System.Linq;
using NativeWin32;
using GarmeVan.Common.Processes;
using GarmeVan.Configuration;

namespace GarmeVan.Watchdog.ProcessWatcher
{
    internal class IndirectlyLaunchedProcessesWatcher : ProcessesWatcherBase
    {
        private readonly System.Collections.Generic.List<IndirectlyLaunchedProgramConfig> _indirectlyLaunchedProgramsConfigs;
        private readonly int _selfProcessId;

        public IndirectlyLaunchedProcessesWatcher(IndirectlyLaunchedProgramsConfig indirectlyLaunchedProgramsConfig, Process selfProcess,
            ProcessHelpers processHelper)
            : base(processHelper)
        {
            _indirectlyLaunchedProgramsConfigs = indirectlyLaunchedProgramsConfig.Items.Where(e => e.Module != "" || e.Name != "").ToList();
            _selfProcessId = selfProcess.Id;

            // This has to come after _selfProcessId is assigned, because AddSelfToWatch reads that
            // field.
            if (indirectlyLaunchedProgramsConfig.SelfWillRelaunch) AddSelfToWatch(selfProcess);
        }

        private void AddSelfToWatch(Process selfProcess)
        {
            try
            {
                // The native path lookup is tried first. If it throws, MainModule.FileName is used
                // instead. If both fail, no self entry is added and no relaunched copy can be
                // matched.
                var mainModule = NativeMethods.GetProcessPathFromProcessId((uint) _selfProcessId);
                var indirectProcessStarterConfig = new IndirectlyLaunchedProgramConfig {Module = mainModule};
                _indirectlyLaunchedProgramsConfigs.Add(indirectProcessStarterConfig);
            }
            catch
            {
                try
                {
                    var mainModule = selfProcess.MainModule.FileName;
                    var indirectProcessStarterConfig = new IndirectlyLaunchedProgramConfig {Module = mainModule};
                    _indirectlyLaunchedProgramsConfigs.Add(indirectProcessStarterConfig);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private bool IsRelevantProcess(Process process)
        {
            string processName;
            string processModule;

            try
            {
                // The own id is rejected here because the self entry added in AddSelfToWatch would
                // otherwise match this very process.
                if (process.Id == _selfProcessId) return false;

                processName = process.ProcessName;
                processModule = NativeMethods.GetProcessPathFromProcessId((uint) process.Id);
            }
            catch
            {
                // Any exception while reading the id, name or path makes the process count as not
                // relevant instead of stopping the whole scan.
                return false;
            }

            return IsRelevantProcess(processModule, processName);
        }

        protected override bool CanUseProcess(Common.Contracts.ProcessInfo processInfo)
        {
            if (processInfo.ProcessId == _selfProcessId) return false;

            var mainModule = processInfo.ExecutablePath;
            var processName = processInfo.Name;

            return IsRelevantProcess(mainModule, processName);
        }

        private bool IsRelevantProcess(string moduleFileName, string processName)
        {
            // A null path makes the process irrelevant even if its name alone would match an
            // entry.
            if (moduleFileName == null) return false;

            return _indirectlyLaunchedProgramsConfigs.Any(e => e.IsMatching(processName, moduleFileName));
        }

        protected override Process[] FindRelevantProcesses()
        {
            // With no entries, no process can match, so the system-wide enumeration is skipped.
            if (_indirectlyLaunchedProgramsConfigs.Count == 0) return System.Array.Empty<Process>();

            var allProcesses = Process.GetProcesses();
            var relevantProcesses = allProcesses.Where(IsRelevantProcess).ToArray();
            // Process objects that did not match are disposed here. Matching ones are returned
            // undisposed and become the caller's to manage.
            foreach (var unusedProcess in allProcesses.Except(relevantProcesses))
            {
                try
                {
                    unusedProcess.Dispose();
                }
                catch
                {
                    // ignored
                }
            }

            return relevantProcesses;
        }
    }
}
