/*
 * Finds processes that match the configured block rules and takes each one through a graceful
 * close, then a kill, then a give-up notice. Adding the first rule subscribes to the
 * process-creation watcher and scans the processes already running. Each match passes through
 * ProcessEnqueued, which raises Blocking and makes the first attempt. Matches that are still alive
 * wait in a queue that a one-shot 100 ms timer re-examines. The rules, the queue and the enqueuing
 * flag are shared with the timer handler under one lock. CloseProcesses is a separate one-off path
 * that kills processes by path or terminates UWP packages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Timers;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Processes;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Processes;
using GarmeVan.Uwp;
using GarmeVan.Watchdog;

namespace GarmeVan.Modules.Processes
{
    public class ProcessBlocker : IProcessBlocker
    {
        /// <summary>
        /// Minimum gap between attempts on one tracked process. With 1000 here and the 100 ms
        /// timer, an entry is retried on the first tick that comes more than a second after its
        /// last attempt.
        /// </summary>
        public uint RepeatIntervalInMilliseconds = 1000;
        private readonly ILogger logger;
        private readonly IGarmeVanServiceProcesses serviceProcesses;
        private readonly Timer checkPendingProcessQueueTimer;

        private readonly List<ProcessBlockRule> rules = new();
        private readonly List<TrackedProcess> processCheckQueue = new();
        private readonly object syncLock = new();
        /// <summary>
        /// Set while rules exist and the watcher subscription is active; when it is false,
        /// CheckProcessToBlock reports every entry as finished so that it is dropped.
        /// </summary>
        private bool isEnqueuing;

        public ProcessBlocker(ILogger logger, IGarmeVanServiceProcesses serviceProcesses)
        {
            this.logger = logger;
            this.serviceProcesses = serviceProcesses;

            // AutoReset is false, so the timer fires once and the handler decides whether to
            // restart it; ticks cannot stack up while a pass holds the lock.
            checkPendingProcessQueueTimer = new Timer
            {
                Interval = 100,
                AutoReset = false
            };

            checkPendingProcessQueueTimer.Elapsed += (_, _) =>
            {
                lock (syncLock)
                {
                    // The index advances only when an entry stays, because RemoveAt(i) shifts the
                    // next entry into slot i.
                    for (var i = 0; i < processCheckQueue.Count;)
                    {
                        var process = processCheckQueue[i];

                        // Entries attempted more recently than the interval are skipped on this
                        // tick.
                        if (DateTime.UtcNow - process.CheckedAt > TimeSpan.FromMilliseconds(RepeatIntervalInMilliseconds))
                        {
                            if (CheckProcessToBlock(process))
                            {
                                process.Dispose();
                                processCheckQueue.RemoveAt(i);
                            }
                            else
                            {
                                i++;
                            }
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // The timer restarts itself until the queue is empty.
                    if (processCheckQueue.Count == 0)
                        checkPendingProcessQueueTimer.Stop();
                    else
                        checkPendingProcessQueueTimer.Start();
                }
            };
        }

        private bool IsEnqueueing
        {
            get
            {
                lock (syncLock)
                    return isEnqueuing;
            }
        }

        private void SetIsEnqueueing(bool value)
        {
            lock (syncLock)
            {
                // The nested lock through IsEnqueueing works because Monitor locks are reentrant
                // on the same thread. The early return keeps the handler from being subscribed
                // twice and the running processes from being rescanned.
                if (IsEnqueueing == value)
                    return;

                isEnqueuing = value;

                if (isEnqueuing)
                {
                    ProcessCreationWatcher.Default.NewProcessDetected += ProcessCreationWatcher_NewProcessDetected;
                    // Processes already running when the first rule arrives are covered here;
                    // later ones come through the watcher event.
                    EnqueueRunningProcesses();
                }
                else
                {
                    ProcessCreationWatcher.Default.NewProcessDetected -= ProcessCreationWatcher_NewProcessDetected;
                }
            }
        }

        public void Dispose()
        {
            lock (syncLock)
            {
                ProcessCreationWatcher.Default.NewProcessDetected -= ProcessCreationWatcher_NewProcessDetected;
                checkPendingProcessQueueTimer.Dispose();
            }
        }

        public event BlockingProcessEventHandler Blocking;
        public event UnableToBlockProcessEventHandler UnableToBlock;
        public event BlockedProcessEventHandler Blocked;

        public ProcessBlockRule[] Rules
        {
            get
            {
                lock (syncLock)
                    return rules.ToArray();
            }
        }

        public void AddRule(ProcessBlockRule rule)
        {
            lock (syncLock)
            {
                rules.Add(rule);
                SetIsEnqueueing(true);
            }
        }

        public void RemoveRule(ProcessBlockRule rule)
        {
            lock (syncLock)
            {
                // When no rule is equal, FirstOrDefault yields null and List.Remove then finds
                // nothing to remove unless the list holds null.
                rules.Remove(rules.FirstOrDefault(a => a.Equals(rule)));
                // Removing the last rule turns enqueuing off, so the next timer pass drops all
                // queued entries.
                SetIsEnqueueing(rules.Count > 0);
            }
        }

        public void ClearRules()
        {
            lock (syncLock)
            {
                rules.Clear();
                SetIsEnqueueing(rules.Count > 0);
            }
        }

        public void CloseProcesses(string[] pathsOrUwpPackageNames, float timeForProcessesToCloseInSeconds)
        {
            // Entries with the UWP prefix go to package termination, and the rest become
            // normalized paths. For the prefixed entries, the first four characters are stripped
            // to get the package name.
            var paths = pathsOrUwpPackageNames
                .Where(a => !a.StartsWith(UwpPackageTerminator.UwpProcessBlockRulePrefix, StringComparison.InvariantCultureIgnoreCase))
                .Select(NormalizePath)
                .ToArray();

            var uwpPackageNames = pathsOrUwpPackageNames
                .Where(a => a.StartsWith(UwpPackageTerminator.UwpProcessBlockRulePrefix, StringComparison.InvariantCultureIgnoreCase))
                .Select(a => a.Substring(4))
                .ToArray();

            if (CollectionChecks.HasItemsArray(paths))
            {
                // The service maps module paths to process IDs; IDs that no longer resolve yield
                // null and are filtered out.
                var processes = serviceProcesses.FindProcessesByModuleName(paths)
                    .Select(GetProcessById)
                    .Where(a => a != null)
                    .ToArray();

                ProcessKiller.KillProcesses(processes, new ProcessKillerConfig
                {
                    TimeToWaitForExit = TimeSpan.FromSeconds(timeForProcessesToCloseInSeconds),
                    ProcessHelpers = ServiceProcessHelper.GetInstance(serviceProcesses)
                });
            }

            foreach (var uwpPackageName in uwpPackageNames)
            {
                if (UwpPackageTerminator.TerminatePackage(uwpPackageName))
                {
                    logger.Info($"Terminated all processes of UWP package \"{uwpPackageName}\".");
                }
            }
        }

        /// <summary>
        /// For example, "C:/Games/App.exe/" gives the local path "C:\Games\App.exe\", which is
        /// trimmed and upper-cased to "C:\GAMES\APP.EXE". A relative path makes the Uri constructor
        /// throw, and the input is then returned unchanged.
        /// </summary>
        private static string NormalizePath(string path)
        {
            try
            {
                return Path.GetFullPath(new Uri(path).LocalPath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .ToUpperInvariant();
            }
            catch
            {
                return path;
            }
        }

        private void ProcessEnqueued(Process process)
        {
            if (!IsEnqueueing)
                return;

            lock (syncLock)
            {
                // Duplicates are detected by process ID. A repeated sighting's own Process object
                // is disposed, because the queued entry keeps its own.
                var enqueued = processCheckQueue.FirstOrDefault(a => a.Process.Id == process.Id);
                if (enqueued == null)
                {
                    enqueued = new TrackedProcess(process);
                    // Processes that match no rule are released at once.
                    if (!ApplyRules(enqueued, rules))
                    {
                        enqueued.Dispose();
                        return;
                    }

                    logger.Warn($"The process \"{enqueued.ProcessName} (ID: {enqueued.ProcessId})\" matches to one or multiple rules and is blocked for termination.");

                    Blocking?.Invoke(enqueued.ProcessId, enqueued.ModuleFilePath, enqueued.ProcessName);

                    // The first check runs with NumberOfTries 0, so it sends CloseMainWindow and
                    // returns false. The entry is therefore queued unless it had already exited.
                    if (!CheckProcessToBlock(enqueued))
                        processCheckQueue.Add(enqueued);
                    else
                        enqueued.Dispose();
                }
                else
                {
                    process.Dispose();
                }

                // The timer is started only when it is not already running.
                if (!checkPendingProcessQueueTimer.Enabled && CollectionChecks.HasItems(processCheckQueue))
                    checkPendingProcessQueueTimer.Start();
            }
        }

        /// <summary>
        /// A process is blocked only when some rule explicitly allows blocking it and no rule
        /// explicitly disallows it. A process that matches both an allowing and a disallowing rule
        /// gives false.
        /// </summary>
        private bool ApplyRules(TrackedProcess enqueued, IEnumerable<ProcessBlockRule> enabledRules)
        {
            var applicableRules = enabledRules.Any(a => a.IsExplicitelyAllowingBlocking(enqueued.ProcessName, enqueued.ModuleFilePath));
            if (applicableRules && enabledRules.Any(a => a.IsExplicitelyDisallowingBlocking(enqueued.ProcessName, enqueued.ModuleFilePath)))
                return false;
            return applicableRules;
        }

        private void EnqueueRunningProcesses()
        {
            foreach (var process in Process.GetProcesses())
                ProcessEnqueued(process);
        }

        /// <summary>
        /// Returns true when an entry is finished (it exited, was given up on, or enqueuing is off)
        /// and false when another attempt is pending. Trace: try 0 closes the main window, try 1 a
        /// full interval later kills, and after one more interval a still-running process raises
        /// UnableToBlock. With the default interval that is about two seconds.
        /// </summary>
        private bool CheckProcessToBlock(TrackedProcess process)
        {
            if (!IsEnqueueing)
                return true;

            try
            {
                // An exception while querying is treated as the process having already gone.
                if (process.Process.CheckHasExited(true))
                {
                    BlockCompleted(process);
                    return true;
                }
            }
            catch // May occur on exiting
            {
                BlockCompleted(process);
                return true;
            }

            if (process.NumberOfTries >= 2)
            {
                logger.Warn($"Unable to block {process.ProcessId}:{process.ProcessName} in the configured time.");
                UnableToBlock?.Invoke(process.ProcessId, process.ModuleFilePath, process.ProcessName);
                return true;
            }

            // Resetting the timestamp makes the timer wait a full interval before the next
            // attempt.
            process.CheckedAt = DateTime.UtcNow;
            KillProcess(process);
            return false;
        }

        private void BlockCompleted(TrackedProcess process)
        {
            logger.Warn($"{process.ProcessId}:{process.ProcessName} was blocked sucessfully.");
            Blocked?.Invoke(process.ProcessId, process.ModuleFilePath, process.ProcessName);
        }

        /// <summary>
        /// Escalates by attempt count. The counter increases even when the call throws, so a failed
        /// close still leads to a kill on the next round.
        /// </summary>
        private void KillProcess(TrackedProcess process)
        {
            try
            {
                switch (process.NumberOfTries)
                {
                    case 0:
                        process.Process.CloseMainWindow();
                        break;
                    case 1:
                        process.Process.Kill();
                        break;
                }
            }
            catch { /* Ignore*/ }

            process.NumberOfTries++;
        }

        /// <summary>
        /// Captures the ID, name and module path once, at construction, so that the events and logs
        /// can still report them after the process has exited.
        /// </summary>
        private sealed class TrackedProcess : IDisposable
        {
            public readonly Process Process;
            public readonly int ProcessId;
            public readonly string ProcessName;
            public readonly string ModuleFilePath;
            public DateTime CheckedAt;
            public int NumberOfTries;

            public TrackedProcess(Process process)
            {
                CheckedAt = DateTime.UtcNow;
                Process = process;

                // These steps run in order, so a failure reading MainModule keeps the ID and name
                // already read and leaves the path null; the rules then see a null path.
                try
                {
                    ProcessId = process.Id;
                    ProcessName = process.ProcessName;
                    ModuleFilePath = process.MainModule!.FileName;
                }
                catch { }
            }

            public void Dispose()
            {
                Process?.Dispose();
            }
        }

        /// <summary>
        /// Converts the creation-event object into a Process and skips it when the conversion
        /// yields null.
        /// </summary>
        private void ProcessCreationWatcher_NewProcessDetected(ManagementBaseObject e)
        {
            var process = ProcessCreationWatcher.Default.ToProcess(e);
            if (process != null)
                ProcessEnqueued(process);
        }

        /// <summary>
        /// Logs as much detail as can be read, falling back through three shorter messages when a
        /// property throws. Returns null when the ID no longer refers to a running process.
        /// </summary>
        private Process GetProcessById(uint processId)
        {
            try
            {
                var process = Process.GetProcessById((int)processId);
                try { logger.Info($"Process \"{process.ProcessName}\" with ID {process.Id} started from \"{process.MainModule?.FileName ?? "?"}\"."); }
                catch
                {
                    try { logger.Info($"Process \"{process.ProcessName}\" with ID {process.Id} started."); }
                    catch
                    {
                        try { logger.Info($"Process with ID {process.Id} started."); }
                        catch
                        {
                            logger.Info($"Process started.");
                        }
                    }
                }
                return process;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
