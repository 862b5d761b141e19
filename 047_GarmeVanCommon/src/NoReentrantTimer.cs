/*
 * Raises Elapsed again and again at a fixed interval, but never lets two runs overlap. The inner
 * System.Timers.Timer fires once per Start, and InternalTimerOnElapsed restarts it only after
 * every subscribed handler has returned. The next tick is therefore timed from the end of the
 * previous handler run, not from the previous tick. Handlers are kept in a delegate field that is
 * updated without a lock, and nothing fires until Start is called.
 */
namespace GarmeVan.Common
{
    using System;
    using System.Threading;
    using System.Timers;

    /// <remarks>
    /// Stops/Starts
    /// </remarks>
    public class NoReentrantTimer : IDisposable
    {
        private readonly System.Timers.Timer _timer;
        private ElapsedEventHandler _elapsed;

        public NoReentrantTimer(TimeSpan interval)
        {
            // AutoReset false makes each Start produce exactly one Elapsed, so repetition comes
            // only from the restart in InternalTimerOnElapsed.
            _timer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = interval.TotalMilliseconds
            };
            _timer.Elapsed += InternalTimerOnElapsed;
        }

        public void Start()
        {
            this._timer.Start();
        }

        public event ElapsedEventHandler Elapsed
        {
            add
            {
                ElapsedEventHandler currentHandler = this._elapsed;
                ElapsedEventHandler oldHandler;
                // Retries until no other thread has changed the delegate between the read and the
                // swap, so concurrent subscriptions are never lost.
                do
                {
                    oldHandler = currentHandler;
                    ElapsedEventHandler newHandler = (ElapsedEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref this._elapsed, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                ElapsedEventHandler currentHandler = this._elapsed;
                ElapsedEventHandler oldHandler;
                do
                {
                    oldHandler = currentHandler;
                    ElapsedEventHandler newHandler = (ElapsedEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref this._elapsed, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void InternalTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                _elapsed?.Invoke(sender, elapsedEventArgs);
            }
            finally
            {
                // we are done, so we can enable the timer again.
                _timer.Start();
            }
        }
    }
}
