/*
 * Tracks progress and cancellation for one operation whose lifetime follows the RPC connections.
 * ReportProgress stores the total and current values and raises ProgressChanged under syncRoot.
 * Cancel sets MustCancel once, raises ShouldCancel and cancels the shared token. When every
 * connection is lost, Dispose runs base disposal, raises ResourceFreed and then disposes the token
 * source. Each event uses a lock-free compare-exchange accessor instead of a lock.
 */
using System;
using System.Threading;
using JsonRPC;

namespace GarmeVan.Common.Progress
{
    public class ProgressHandler : RPCLifeTimeAwareInstance, IProgressHandler, IConnectionDependentResource
    {
        /// <summary>
        /// Protected so that subclasses can share it; ProgressChanged and ShouldCancel handlers run
        /// while it is held.
        /// </summary>
        protected readonly object syncRoot = new object();

        private ProgressChangedEventHandler m_progressChanged;

        private int m_total;
        private int m_current;

        private bool m_mustCancelled;
        /// <summary>
        /// Created with the instance and disposed in Dispose; reading CancellationToken after that
        /// throws ObjectDisposedException.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource = new CancellationTokenSource();

        private ConnectionDependentResourceFreedEventHandler m_resourceFreed;
        private ShouldCancelEventHandler m_shouldCancel;

        public ProgressHandler(IMessageHandler messageHandler)
        {
        }

        #region Progress

        /// <summary>
        /// Retries until a combined list replaces an unchanged snapshot, so concurrent subscribers
        /// never overwrite each other.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                ProgressChangedEventHandler current = m_progressChanged;
                ProgressChangedEventHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (ProgressChangedEventHandler) Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_progressChanged, updated,
                        previous);
                } while (!ReferenceEquals(current, previous));
            }
            remove
            {
                ProgressChangedEventHandler current = m_progressChanged;
                ProgressChangedEventHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (ProgressChangedEventHandler) Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_progressChanged, updated,
                        previous);
                } while (!ReferenceEquals(current, previous));
            }
        }

        public int Total
        {
            get => m_total;
            private set => m_total = value;
        }

        public int Current
        {
            get => m_current;
            private set => m_current = value;
        }

        /// <summary>
        /// Stores max and current, then raises the event with them; there is no range check. For
        /// example, ReportProgress(3, 10, x) leaves Current 3 and Total 10, and handlers receive
        /// (3, 10, x).
        /// </summary>
        public void ReportProgress(int current, int max, object extraInformation)
        {
            lock (syncRoot)
            {
                Total = max;
                Current = current;
                m_progressChanged?.Invoke(current, Total, extraInformation);
            }
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Only the first call acts; later calls return at once. ShouldCancel handlers run before
        /// the token is cancelled, so they see MustCancel true while the token is not yet
        /// signalled.
        /// </summary>
        public void Cancel()
        {
            lock (syncRoot)
            {
                if (MustCancel)
                    return;

                MustCancel = true;

                m_shouldCancel?.Invoke();

                // Token callbacks run synchronously on this thread while syncRoot is still held.
                m_cancellationTokenSource.Cancel();
            }
        }

        public bool MustCancel
        {
            get => m_mustCancelled;
            private set => m_mustCancelled = value;
        }

        public CancellationToken CancellationToken
        {
            get => m_cancellationTokenSource.Token;
        }

        #endregion

        #region IRPCLifeTimeAwareInstance

        /// <summary>
        /// Losing every connection ends this instance's lifetime.
        /// </summary>
        public void OnAllConnectionsLost()
        {
            Dispose();
        }

        /// <summary>
        /// The order is base disposal, then ResourceFreed with this instance, then the token
        /// source. A later first Cancel call throws from the disposed source.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            m_resourceFreed?.Invoke(this);

            m_cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Same compare-exchange loop as ProgressChanged.
        /// </summary>
        public event ConnectionDependentResourceFreedEventHandler ResourceFreed
        {
            add
            {
                ConnectionDependentResourceFreedEventHandler current = m_resourceFreed;
                ConnectionDependentResourceFreedEventHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (ConnectionDependentResourceFreedEventHandler) Delegate.Combine(previous,
                            value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_resourceFreed, updated, previous);
                } while (!ReferenceEquals(current, previous));
            }
            remove
            {
                ConnectionDependentResourceFreedEventHandler current = m_resourceFreed;
                ConnectionDependentResourceFreedEventHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (ConnectionDependentResourceFreedEventHandler) Delegate.Remove(previous,
                            value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_resourceFreed, updated, previous);
                } while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Same compare-exchange loop; these handlers run inside Cancel under syncRoot.
        /// </summary>
        public event ShouldCancelEventHandler ShouldCancel
        {
            add
            {
                ShouldCancelEventHandler current = m_shouldCancel;
                ShouldCancelEventHandler previous;
                do
                {
                    previous = current;
                    var updated = (ShouldCancelEventHandler) Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_shouldCancel, updated, previous);
                } while (!ReferenceEquals(current, previous));
            }
            remove
            {
                ShouldCancelEventHandler current = m_shouldCancel;
                ShouldCancelEventHandler previous;
                do
                {
                    previous = current;
                    var updated =
                        (ShouldCancelEventHandler) Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_shouldCancel, updated, previous);
                } while (!ReferenceEquals(current, previous));
            }
        }

        #endregion
    }
}
