using System;
using System.Threading;

namespace GarmeVan.ScreenReader.Utility
{
    /// <summary>
    /// Encapsulates a sequence of cancellable events.
    /// Call <see cref="Cancel"/> to cancel the last event, and prepare this instance for a new event.
    /// </summary>
    public sealed class RenewableCancellationTokenSource : IDisposable
    {
        private CancellationTokenSource cancellationTokenSource;
        private readonly object cancellationTokenSourceLock = new object();
        private bool disposed;

        /// <summary>
        /// Cancels the current token and prepares this instance for a new sequence of events.
        /// </summary>
        public CancellationToken New()
        {
            // Prevent usage of non-existing object
            lock (this.cancellationTokenSourceLock)
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("Disposed.");
                }

                this.Cancel();
                this.cancellationTokenSource = new CancellationTokenSource();

                return this.cancellationTokenSource.Token;
            } // lock
        }


        /// <summary>
        /// Gets the current cancellation token source.
        /// Returns <see langword="null"/> if empty.
        /// </summary>
        public CancellationTokenSource Current
        {
            get
            {
                // Prevent Cancel from being called while about to return
                lock (this.cancellationTokenSourceLock)
                {
                    return this.cancellationTokenSource;
                } // lock
            }
        }

        /// <summary>
        /// Cancels the current token.
        /// </summary>
        public void Cancel()
        {
            // Prevent Current from being called while this.cancellationTokenSource is cancelled, because it would be cancelled for all subscribers.
            lock (this.cancellationTokenSourceLock)
            {
                // Always cleanup. If called repeatedly on empty token, nothing should occur.
                this.cancellationTokenSource?.Cancel();
                this.cancellationTokenSource?.Dispose();
                this.cancellationTokenSource = null;
            } // lock
        }

        public void Dispose()
        {
            lock (this.cancellationTokenSourceLock)
            {
                this.disposed = true;
                this.Cancel();
            } // lock
        } // method Dispose
    } // class RenewableCancellationTokenSource
} // namespace
