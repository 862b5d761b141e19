/*
 * Shares one CancellationTokenSource among several users and disposes it only after it has been
 * cancelled and the last reference is released. Each successful TryAddReference must be matched by
 * one RemoveReference, and once the source is cancelled or disposed no new tokens are handed out.
 */
using System.Threading;

namespace GarmeVan.Watchdog.ProcessWatcher
{
    internal class CancellationTokenSourceRequester
    {
        private readonly object _lock = new object();
        private int _refCount = 0;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public CancellationTokenSourceRequester()
        {
        }

        public bool TryAddReference(out CancellationToken token)
        {
            token = default(CancellationToken);
            lock (_lock)
            {
                if (null == _cancellationTokenSource)
                    return false;
                if (_cancellationTokenSource.IsCancellationRequested)
                    return false;
                _refCount++;
                token = _cancellationTokenSource.Token;
            }
            return true;
        }
        public void RemoveReference()
        {
            lock (_lock)
            {
                _refCount--;
                if (_refCount != 0)
                    return;
                if (null == _cancellationTokenSource)
                    return;
                // Cancel leaves the source alive while references remain so holders' tokens stay
                // usable; whichever release drops the count to zero after cancellation disposes
                // it.
                if (!_cancellationTokenSource.IsCancellationRequested)
                    return;
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }
        public void Cancel()
        {
            lock (_lock)
            {
                _cancellationTokenSource?.Cancel();
            }
        }
    }
}
