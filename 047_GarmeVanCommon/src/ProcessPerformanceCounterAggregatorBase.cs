/*
 * Samples the "Process" performance counters at intervals for every running instance whose name
 * matches one of the requested process names, and hands the sums to a subclass through
 * OnPerformanceDataGathered. Start takes one sample at once, and then a NoReentrantTimer samples
 * every updateTimeInMs. Stop disposes the timer and all cached counters, and Dispose stops for
 * good. Sampling, Start and Stop share one lock, and counters are cached per instance between
 * samples and disposed once their instance disappears.
 */
namespace GarmeVan.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using GarmeVan.Common;

    /// <remarks>
    /// Stops/Starts
    /// </remarks>
    public abstract class ProcessPerformanceCounterAggregatorBase : IDisposable
    {
        protected const string PFC_ProcessorTime = "% Processor Time";
        protected const string PFC_WorkingSet = "Working Set";

        protected class ProcessPerformanceValues
        {
            /// <summary>
            /// Sum over all matched instances as fractions of one core (1.0 means one fully busy
            /// core), so it can exceed 1 on multi-core machines.
            /// </summary>
            public float ProcessorTime;
            public long WorkingSet;
            /// <summary>
            /// Keyed by the lowercase name without its "#n" suffix, so several instances of one
            /// program add up under one key.
            /// </summary>
            public Dictionary<string, float> ProcessorTimeByProcess = new Dictionary<string, float>();
            public Dictionary<string, long> WorkingSetByProcess = new Dictionary<string, long>();
        }

        protected abstract void OnPerformanceDataGathered(ProcessPerformanceValues processPerformanceValues);

        private readonly object _stopStartSyncLock = new object();
        private readonly string[] _processNames;
        private int _updateTimeInMs;
        private readonly List<PerformanceCounter> _performanceCounters = new List<PerformanceCounter>();
        private bool _disposed;
        private NoReentrantTimer _timer;

        public ProcessPerformanceCounterAggregatorBase(string[] processNames, int updateTimeInMs)
        {
            _processNames = processNames;
            _updateTimeInMs = updateTimeInMs;
        }

        public void Dispose()
        {
            lock (_stopStartSyncLock)
            {
                if (_disposed)
                    return;

                // Stop runs before _disposed is set because Stop returns at once when the object
                // is already disposed.
                this.Stop();
                _disposed = true;
            }
        }

        public void Start()
        {
            lock (_stopStartSyncLock)
            {
                if (_disposed)
                    return;

                // The call below may throw after a system suspension.
                // It appears to be an invalid operation as long as:
                // (a) GENERIC_READ | GENERIC_WRITE | GENERIC_EXECUTE | GENERIC_ALL security access is not established for an object to non-administrative users.
                // (b) GetPerfData is called from another process using the registry function RegQueryValueEx
                // It may be related to the fact that the performance counters may be based on WMI and simply crash or refresh after the resume event.
                try
                {
                    // This first sample creates the counters, so the rate-based processor time has
                    // a starting point when the first tick reads it; a failed sample here or in a
                    // tick is swallowed.
                    this.InternalUpdate();
                }
                catch
                {
                }

                _timer = new NoReentrantTimer(TimeSpan.FromMilliseconds(_updateTimeInMs));
                _timer.Elapsed += (sender, args) =>
                {
                    // The tick takes the same lock as Start and Stop, so a sample cannot run while
                    // the counters are being disposed.
                    lock (_stopStartSyncLock)
                    {
                        try
                        {
                            this.InternalUpdate();
                        }
                        catch
                        {
                        }
                    }
                };
                _timer.Start();

                this.OnStarted();
            }
        }

        public void Stop()
        {
            lock (_stopStartSyncLock)
            {
                if (_disposed || _timer is null)
                    return;

                _timer.Dispose();
                _timer = null;

                foreach (var performanceCounter in _performanceCounters)
                    performanceCounter.Dispose();
                _performanceCounters.Clear();

                this.OnStopped();
            }
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnStopped()
        {
        }

        #region Private members
        private void EnumProcesses(Action<string, string> processHandler)
        {
            var performanceCounterCategory = new PerformanceCounterCategory("Process");
            // Instances are filtered by their base name; the "Process" category adds "#n" suffixes
            // when one program runs several times, as in "app" and "app#1".
            var processInstanceNames = performanceCounterCategory.GetInstanceNames().Where(IsRequestedProcess).Select(x => new { InstanceName = x, ProcessName = GetNameFromInstanceName(x) });

            foreach (var processInstanceName in processInstanceNames)
            {
                try
                {
                    // A failing instance, for example a process that exited after the names were
                    // listed, is skipped without affecting the others.
                    processHandler(processInstanceName.InstanceName, processInstanceName.ProcessName);
                }
                catch
                {
                    // In case the associated process exits while enumerating the processes
                }
            }
        }

        private void InternalUpdate()
        {
            var processPerformanceValues = new ProcessPerformanceValues();
            // Snapshot of the cache: each counter still in use during this pass is removed from
            // it, so whatever remains afterwards belongs to instances that are gone.
            var oldPerformanceCounters = _performanceCounters.ToList();

            this.EnumProcesses((instanceName, processName) => {
                {
                    var workingSetCounter = _performanceCounters.FirstOrDefault(x =>
                        x.InstanceName == instanceName
                        && x.CounterName == PFC_WorkingSet);

                    if (workingSetCounter is null)
                    {
                        // Opened read-only; the working set is read through RawValue directly
                        // because it needs no second sample.
                        workingSetCounter = new PerformanceCounter("Process", PFC_WorkingSet, instanceName, true);
                        _performanceCounters.Add(workingSetCounter);
                    }
                    else
                    {
                        oldPerformanceCounters.Remove(workingSetCounter);
                    }

                    var workingSet = workingSetCounter.RawValue;

                    {
                        processPerformanceValues.WorkingSetByProcess.TryGetValue(processName, out var tmp);
                        processPerformanceValues.WorkingSetByProcess[processName] = tmp + workingSet;
                        processPerformanceValues.WorkingSet = processPerformanceValues.WorkingSet + workingSet;
                    }
                }

                {
                    var processorTimeCounter = _performanceCounters.FirstOrDefault(x =>
                        x.InstanceName == instanceName
                        && x.CounterName == PFC_ProcessorTime);

                    if (processorTimeCounter is null)
                    {
                        processorTimeCounter = new PerformanceCounter("Process", PFC_ProcessorTime, instanceName, true);
                        _performanceCounters.Add(processorTimeCounter);
                    }
                    else
                    {
                        oldPerformanceCounters.Remove(processorTimeCounter);
                    }

                    // On a new counter's first call NextValue returns 0, because it needs two
                    // samples; its result is a percent of one core, so 150 becomes 1.5.
                    var processorTime = processorTimeCounter.NextValue() / 100;

                    {
                        processPerformanceValues.ProcessorTimeByProcess.TryGetValue(processName, out var tmp);
                        processPerformanceValues.ProcessorTimeByProcess[processName] = tmp + processorTime;
                        processPerformanceValues.ProcessorTime = processPerformanceValues.ProcessorTime + processorTime;
                    }
                }
            });

            // Disposes the counters left in the snapshot and drops them from the cache, so the
            // cache does not keep counters for exited processes.
            foreach (var oldPerformanceCounter in oldPerformanceCounters)
            {
                oldPerformanceCounter.Dispose();
                _performanceCounters.Remove(oldPerformanceCounter);
            }

            this.OnPerformanceDataGathered(processPerformanceValues);
        }

        private bool IsRequestedProcess(string instanceName)
        {
            var currentProcessName = GetNameFromInstanceName(instanceName);
            // Requested names are lowercased for each comparison; GetNameFromInstanceName has
            // already lowercased and stripped the instance name, so "MyApp" matches the instance
            // "MyApp#2".
            return _processNames.Any(x => x.ToLowerInvariant() == currentProcessName);
        }
        #endregion

        #region internal members
        internal static string GetNameFromInstanceName(string instanceName)
        {
            var currentProcessName = instanceName.ToLowerInvariant();
            // Only the last '#' counts, so "app#x#3" becomes "app#x", and a name without '#' is
            // only lowercased.
            var index = currentProcessName.LastIndexOf('#');

            if (index >= 0)
                currentProcessName = currentProcessName.Substring(0, index);

            return currentProcessName;
        } 
        #endregion
    }
}
