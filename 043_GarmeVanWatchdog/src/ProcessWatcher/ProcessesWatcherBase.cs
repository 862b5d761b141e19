/*
 * Keeps a set of live Process objects and raises events as processes join and leave it.
 * InitializeWatcher fills the set from the subclass's FindRelevantProcesses and then subscribes to
 * new-process notifications, which are filtered through CanUseProcess. Every process accepted by
 * either path gets an ObserveExit task, which adds it to _listOfProcesses, raises NewProcess,
 * waits for the process to exit or for cancellation, then removes it and raises ProcessExited.
 * When the set becomes empty, AllProcessesExited is raised on a thread-pool task. _listOfProcesses
 * also serves as the lock object, and Dispose cancels the waits, unsubscribes and disposes every
 * tracked process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Processes;

namespace GarmeVan.Watchdog.ProcessWatcher
{
    internal abstract class ProcessesWatcherBase : IDisposable
    {
        /// <summary>
        /// currentCount is the size of the tracked list right after the add or remove.
        /// </summary>
        public delegate void ProcessEventHandler(Process process, int currentCount);
        public event ProcessEventHandler NewProcess { add => _newProcessHandler += value; remove => _newProcessHandler -= value; }
        public event ProcessEventHandler ProcessExited { add => _processExitedHandler += value; remove => _processExitedHandler -= value; }

        private bool _disposed;

        private ProcessEventHandler _newProcessHandler;
        private ProcessEventHandler _processExitedHandler;

        protected readonly ProcessHelpers ProcessHelpers;
        protected abstract Process[] FindRelevantProcesses();
        protected abstract bool CanUseProcess(ProcessInfo processInfo);

        private readonly List<Process> _listOfProcesses = new List<Process>();
        private readonly CancellationTokenSourceRequester _cancellation = new CancellationTokenSourceRequester();

        private AllProcessesExitedEventHandler _allProcessesExitedHandler;

        protected ProcessesWatcherBase(ProcessHelpers processHelpers)
        {
            ProcessHelpers = processHelpers;
        }

        public void InitializeWatcher()
        {
            // Each found process is swapped for an equal instance already in the list, so the
            // Intersect and Except below compare the stored objects by reference.
            var processFromThisCurrentAsyncMethod = FindRelevantProcesses().Select(GetActualProcessInstance).ToArray();

            // processesToAdd holds found processes that are already tracked. They are neither
            // observed again nor removed.
            var processesToAdd = processFromThisCurrentAsyncMethod.Intersect(_listOfProcesses).ToArray();
            var processesToStartObserving = processFromThisCurrentAsyncMethod.Except(processesToAdd).ToArray();
            // Tracked processes that are no longer found are removed, and ProcessExited is raised
            // for them.
            var processesToStopObserving = _listOfProcesses.Except(processFromThisCurrentAsyncMethod).ToArray();

            // ObserveExit is not awaited. It adds the process to the list synchronously, before
            // its first await.
            foreach (var process in processesToStartObserving) ObserveExit(process);
            foreach (var process in processesToStopObserving) RemoveWatchAndEventually(process);

            // ReSharper disable once InconsistentlySynchronizedField
            ProcessHelpers.NewProcessDetected.NewProcessDetected += OnNewProcessDetected;
        }

        private void OnNewProcessDetected(ProcessInfo processInfo)
        {
            lock (_listOfProcesses)
            {
                // Notifications that arrive after Dispose are ignored.
                if (_disposed) return;

                try
                {
                    if (!CanUseProcess(processInfo)) return;

                    var process = ToProcess(processInfo);
                    if (process == null) return;

                    // ObserveExit takes the same lock again before its first await. This works
                    // because C# lock is reentrant on the same thread.
                    ObserveExit(process); // async
                }
                catch
                {
                    // ignored
                }
            }
        }

        public Process ToProcess(ProcessInfo processInfo)
        {
            try
            {
                // GetProcessById throws if the process has already ended. In that case null is
                // returned and the notification is dropped.
                return Process.GetProcessById((int) processInfo.ProcessId);
            }
            catch
            {
                return null;
            }
        }

        public event AllProcessesExitedEventHandler AllProcessesExited {add => _allProcessesExitedHandler += value; remove => _allProcessesExitedHandler -= value;}

        public Process[] Processes {
            get
            {
                lock (_listOfProcesses)
                {
                    // The property returns a copy, so callers can iterate it while the list keeps
                    // changing.
                    return _listOfProcesses.ToArray();
                }
            }
        }

        public void Dispose()
        {
            lock (_listOfProcesses)
            {
                if (_disposed) return;
                _disposed = true;

                // Cancelling completes every pending ObserveExit wait. Their
                // RemoveWatchAndEventually calls then return early because _disposed is set, so no
                // exit events are raised after Dispose.
                _cancellation.Cancel();
                ProcessHelpers.NewProcessDetected.NewProcessDetected -= OnNewProcessDetected;

                foreach (var listedProcess in _listOfProcesses) listedProcess.Dispose();
                _listOfProcesses.Clear();
            }
        }

        private async Task ObserveExit(Process process)
        {
            try
            {
                // If no cancellation token can be obtained, the process is not observed at all.
                if (!_cancellation.TryAddReference(out var cancellation)) return;
                lock (_listOfProcesses)
                {
                    var actual = GetActualProcessInstance(process);
                    // The OS process is already tracked, so the reference is released and the
                    // duplicate object is disposed unless it is the stored one. This keeps one
                    // Process per OS process in the list.
                    if (_listOfProcesses.Contains(actual))
                    {
                        _cancellation.RemoveReference();
                        if (!ReferenceEquals(actual, process)) process.Dispose();
                        return;
                    }
                    _listOfProcesses.Add(process);
                }

                _newProcessHandler?.Invoke(process, _listOfProcesses.Count);

                try
                {
                    var taskCompletionSource = new TaskCompletionSource<object>();
                    // Either cancellation or process exit completes the wait. TrySetResult makes
                    // the second signal harmless.
                    cancellation.Register(() => taskCompletionSource.TrySetResult(null));
                    ProcessHelpers.RegisterOnExited.RegisterOnExited(process, () =>
                    {
                        taskCompletionSource.TrySetResult(null);
                    }, checkHasExited: true);
                    await taskCompletionSource.Task.ConfigureAwait(false);
                }
                catch
                {
                    // ignored
                }
                finally {
                    // The reference is released whether the wait finished normally or threw.
                    _cancellation.RemoveReference();
                }

                lock (_listOfProcesses) RemoveWatchAndEventually(process);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void RemoveWatchAndEventually(Process process)
        {
            if (_disposed) return;
            // A false result means the process was already removed, so ProcessExited fires only
            // once per tracked object.
            if (!_listOfProcesses.Remove(process)) return;

            _processExitedHandler?.Invoke(process, _listOfProcesses.Count);
            // Disposal is queued only after the handlers have received the object.
            Task.Run(process.Dispose);

            // With two tracked processes, the first exit leaves a count of 1 and sends no signal.
            // The second exit leaves 0 and raises AllProcessesExited.
            if (_listOfProcesses.Count == 0) SignalAllProcessesExited();
        }

        private Process GetActualProcessInstance(Process actual)
        {
            // Returns the tracked instance that ProcessEx.IsEqual accepts as equal, or the
            // argument itself if there is none.
            return _listOfProcesses.FirstOrDefault(e => ProcessEx.IsEqual(e, actual)) ?? actual;
        }

        private void SignalAllProcessesExited()
        {
            // The handler runs on the thread pool, outside the caller's lock, and its exceptions
            // are swallowed.
            _ = Task.Run(() =>
            {
                try
                {
                    _allProcessesExitedHandler?.Invoke();
                }
                catch
                {
                    // ignored
                }
            });
        }
    }
}
