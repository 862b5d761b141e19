using System;
using System.Threading;
using JsonRPC;

namespace GarmeVan.Common.Progress
{
    public class ProgressHandler : RPCLifeTimeAwareInstance, IProgressHandler, IConnectionDependentResource
    {
        protected readonly object syncRoot = new object();

        private ProgressChangedEventHandler m_progressChaned;

        private int m_total;
        private int m_current;

        private bool m_mustCancelled;
        private CancellationTokenSource m_MustCancelled = new CancellationTokenSource();

        private ConnectionDependentResourceFreedEventHandler m_resourceFreed;
        private ShouldCancelEventHandler m_shouldCancel;

        public ProgressHandler(IMessageHandler messageHandler)
        {
        }

        #region Progress

        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                ProgressChangedEventHandler current = m_progressChaned;
                ProgressChangedEventHandler delegate2;
                do
                {
                    delegate2 = current;
                    var delegate3 =
                        (ProgressChangedEventHandler) Delegate.Combine((Delegate) delegate2, (Delegate) value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_progressChaned, delegate3,
                        delegate2);
                } while ((object) current != (object) delegate2);
            }
            remove
            {
                ProgressChangedEventHandler current = m_progressChaned;
                ProgressChangedEventHandler delegate2;
                do
                {
                    delegate2 = current;
                    var delegate3 =
                        (ProgressChangedEventHandler) Delegate.Remove((Delegate) delegate2, (Delegate) value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_progressChaned, delegate3,
                        delegate2);
                } while ((object) current != (object) delegate2);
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

        public void ReportProgress(int current, int max, object extraInformation)
        {
            lock (syncRoot)
            {
                Total = max;
                Current = current;
                m_progressChaned?.Invoke(current, Total, extraInformation);
            }
        }

        #endregion

        #region Cancel

        public void Cancel()
        {
            lock (syncRoot)
            {
                if (MustCancel)
                    return;

                MustCancel = true;

                m_shouldCancel?.Invoke();

                m_MustCancelled.Cancel();
            }
        }

        public bool MustCancel
        {
            get => m_mustCancelled;
            private set => m_mustCancelled = value;
        }

        public CancellationToken CancellationToken
        {
            get => m_MustCancelled.Token;
        }

        #endregion

        #region IRPCLifeTimeAwareInstance

        public void OnAllConnectionsLost()
        {
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();

            m_resourceFreed?.Invoke(this);

            m_MustCancelled.Dispose();
        }

        public event ConnectionDependentResourceFreedEventHandler ResourceFreed
        {
            add
            {
                ConnectionDependentResourceFreedEventHandler current = m_resourceFreed;
                ConnectionDependentResourceFreedEventHandler delegate2;
                do
                {
                    delegate2 = current;
                    var delegate3 =
                        (ConnectionDependentResourceFreedEventHandler) Delegate.Combine((Delegate) delegate2,
                            (Delegate) value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_resourceFreed, delegate3, delegate2);
                } while ((object) current != (object) delegate2);
            }
            remove
            {
                ConnectionDependentResourceFreedEventHandler current = m_resourceFreed;
                ConnectionDependentResourceFreedEventHandler delegate2;
                do
                {
                    delegate2 = current;
                    var delegate3 =
                        (ConnectionDependentResourceFreedEventHandler) Delegate.Remove((Delegate) delegate2,
                            (Delegate) value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_resourceFreed, delegate3, delegate2);
                } while ((object) current != (object) delegate2);
            }
        }

        public event ShouldCancelEventHandler ShouldCancel
        {
            add
            {
                ShouldCancelEventHandler current = m_shouldCancel;
                ShouldCancelEventHandler delegate2;
                do
                {
                    delegate2 = current;
                    var delegate3 = (ShouldCancelEventHandler) Delegate.Combine((Delegate) delegate2, (Delegate) value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_shouldCancel, delegate3, delegate2);
                } while ((object) current != (object) delegate2);
            }
            remove
            {
                ShouldCancelEventHandler current = m_shouldCancel;
                ShouldCancelEventHandler delegate2;
                do
                {
                    delegate2 = current;
                    var delegate3 =
                        (ShouldCancelEventHandler) Delegate.Remove((Delegate) delegate2, (Delegate) value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_shouldCancel, delegate3, delegate2);
                } while ((object) current != (object) delegate2);
            }
        }

        #endregion
    }
}
