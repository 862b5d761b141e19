/*
 * Gives derived processors a start/stop lifecycle and asynchronous disposal, built on a
 * cancellation token source. StartAsync creates a fresh source and calls OnStartAsync. StopAsync
 * cancels that source and calls OnStopAsync, so derived work should observe StopCancellationToken.
 * Running state is read from the source: the processor is running when a source exists and has not
 * been cancelled. Closing stops a running processor, runs OnDisposingAsync, then marks the object
 * disposed, so later start or stop calls throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Framework.Processing
{
    public abstract class ProcessorWithCancellationToken : IProcessor, IDisposable, IDisposableAsync
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private         CancellationTokenSource _stopCancellationTokenSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private         bool                    _disposed;
        protected       Diagnostic.ILogger      Log;

        protected ProcessorWithCancellationToken(Diagnostic.ILogger logger)
        {
            Microsoft.Requires.NotNull(logger, nameof(logger));

            Log = logger;
        }

        public Task StartAsync()
        {
            ThrowIfDisposed();

            if (IsRunning)
            {
                return Task.CompletedTask;
            }

            Log.Debug("Starting.");

            // The old source is already cancelled. It is swapped out before it is disposed, so
            // StopCancellationToken reads the new source from this point on.
            var previousSource = _stopCancellationTokenSource;
            _stopCancellationTokenSource = new CancellationTokenSource();
            previousSource.SafeDispose();

            return OnStartAsync();
        }

        public Task StopAsync()
        {
            ThrowIfDisposed();

            if (!IsRunning)
            {
                return Task.CompletedTask;
            }
            
            Log.Debug("Stopping.");
            
            // Cancelling first makes IsRunning false, so a second StopAsync made while OnStopAsync
            // is still running returns at once.
            _stopCancellationTokenSource.Cancel();
            return OnStopAsync();
        }

        /// <summary>
        /// A null source (never started) and a cancelled source (stopped) both count as not
        /// running.
        /// </summary>
        public bool IsRunning => _stopCancellationTokenSource is { IsCancellationRequested: false };

        /// <summary>
        /// Throws before the first StartAsync. After a stop it still returns the cancelled token of
        /// the last run.
        /// </summary>
        protected CancellationToken StopCancellationToken  => _stopCancellationTokenSource?.Token ?? throw new InvalidOperationException();

        /// <summary>
        /// Catches only TaskCanceledException, so a cancelled delay simply ends early instead of
        /// faulting the caller.
        /// </summary>
        protected static async Task SafeDelayAsync(TimeSpan delay, CancellationToken cancelationToken)
        {
            try
            {
                await Task.Delay(delay, cancelationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
            }
        }

        protected void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(typeof(ProcessorWithCancellationToken).Name);
            }
        }

        protected abstract Task OnStartAsync();
        protected abstract Task OnStopAsync();
        protected virtual Task OnDisposingAsync() => Task.CompletedTask;

        public virtual Task CloseAsync()
        {
            GC.SuppressFinalize(this);

            return CloseAsync(true);
        }

        /// <summary>
        /// _disposed is set only at the end because StopAsync calls ThrowIfDisposed and would
        /// otherwise throw. A second close skips both stopping and OnDisposingAsync.
        /// </summary>
        private async Task CloseAsync(bool disposing)
        {
            if (!_disposed && disposing)
            {
                if (IsRunning)
                {
                    await StopAsync().ConfigureAwait(false);
                }

                await OnDisposingAsync().ConfigureAwait(false);
            }

            _disposed = true;
        }

        Task IDisposableAsync.DisposeAsync() => CloseAsync();

        void IDisposable.Dispose()
        {
            // Blocks the calling thread until the asynchronous close completes.
            CloseAsync(true).Wait();
            GC.SuppressFinalize(this);
        }
    }
}
