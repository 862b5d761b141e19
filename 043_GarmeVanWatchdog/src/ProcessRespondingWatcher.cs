/*
 * Answers whether a process's UI is responsive by polling every check interval until it either
 * responds or loses its main window. Concurrent PingAsync calls share one pending task, and
 * Dispose cancels both the polling loop and that task.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Watchdog
{
    public class ProcessRespondingWatcher : IDisposable
    {
        private readonly Process _process;
        private readonly int _checkIntervalMs;
        private CancellationTokenSource _cts;
        private bool _disposed;

        private readonly object _syncLock = new object();
        private TaskCompletionSource<bool> _pingTcs;

        public ProcessRespondingWatcher(Process process, int checkIntervalMs = 2000)
        {
            _process = process ?? throw new ArgumentNullException(nameof(process));
            _checkIntervalMs = checkIntervalMs;
            _cts = new CancellationTokenSource();
        }

        private bool ProcessIsRunning()
        {
            try
            {
                // A process without a main window handle, including one that has exited, counts as
                // not running, so pinging a windowless process resolves to false at once.
                return (_process != null && _process.MainWindowHandle != IntPtr.Zero);
            }
            catch
            {
                return false;
            }
        }

        public Task<bool> PingAsync()
        {
            lock (_syncLock)
            {
                if(_disposed)
                    throw new ObjectDisposedException(nameof(ProcessRespondingWatcher));
                // A ping still in progress is handed out again instead of starting a second
                // polling loop; only a completed one is replaced.
                if (_pingTcs != null && !_pingTcs.Task.IsCompleted)
                    return _pingTcs.Task;
                // Running continuations asynchronously keeps awaiting code from running inline on
                // the polling thread or inside Dispose's lock.
                _pingTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            Task.Run(async () =>
            {
                try
                {
                    while (!_cts.IsCancellationRequested)
                    {
                        // Refresh drops the cached MainWindowHandle and Responding values so each
                        // pass sees current state. With the 2000 ms default, a UI hung for 5 s is
                        // checked at about 0, 2, 4 and 6 s and resolves true at the last check.
                        _process.Refresh();
                        if (!ProcessIsRunning())
                        {
                            _pingTcs.TrySetResult(false);
                            return;
                        }
                        if (_process.Responding)
                        {
                            _pingTcs.TrySetResult(true);
                            return;
                        }
                        await Task.Delay(_checkIntervalMs, _cts.Token);
                    }
                    _pingTcs.TrySetCanceled();
                }
                catch (OperationCanceledException)
                {
                    _pingTcs.TrySetCanceled();
                }
                catch(Exception ex)
                {
                    _pingTcs.TrySetException(ex);
                }
            }, _cts.Token);
            return _pingTcs.Task;
        }

        public void Dispose()
        {
            lock(_syncLock)
            {
                if(_disposed)
                    return;
                _disposed = true;
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = null;
                _pingTcs?.TrySetCanceled();
                _pingTcs = null;
            }
        }
    }
}
