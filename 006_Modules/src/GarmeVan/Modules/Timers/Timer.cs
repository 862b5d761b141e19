/*
 * Implements a named countdown timer that raises Triggered when its duration runs out, built on a
 * System.Timers.Timer that is recreated on each start or resume. The public control methods all go
 * through the State setter, which moves between Stopped, Paused and Running. That setter keeps
 * _remainingSeconds and _startTime consistent, so while running the RemainingSeconds getter can
 * compute the time left from the clock. Mutable state is guarded by _sync, and the Elapsed
 * callback takes the same lock, so state changes and expirations are serialized. The owning Timers
 * collection is used only by Remove.
 */
using System;
using System.Threading;
using JsonRPC;
using GarmeVan.Modules.Contracts.Timers;
using ITimer = GarmeVan.Modules.Contracts.Timers.ITimer;

namespace GarmeVan.Modules.Timers
{
    public class Timer : RPCLifeTimeAwareInstance, ITimer
    {
        private readonly object _sync = new object();
        private readonly Timers _timers;
        private bool _autoRestart;
        /// <summary>
        /// Defaults to one second, but the constructor overwrites it through the validating
        /// DurationInSeconds setter.
        /// </summary>
        private float _durationInSeconds = 1f;
        /// <summary>
        /// Time left, as captured on pause or set explicitly; it is returned directly only while
        /// Paused, and while Running it seeds StartTimer.
        /// </summary>
        private float _remainingSeconds;
        /// <summary>
        /// Backdated start of the current run; while Running, the getter subtracts the time elapsed
        /// since this from the full duration.
        /// </summary>
        private DateTime _startTime = DateTime.UtcNow;
        private TimerState _state;
        /// <summary>
        /// Platform timer for the current run; null when no run is scheduled, and replaced rather
        /// than reused by each StartTimer call.
        /// </summary>
        private System.Timers.Timer _timer;
        private TimerTriggeredEventHandler _triggered;
        private TimerStateChangedEventHandler _stateChanged;
        private readonly string _timerName;

        public Timer(string name, float durationInSeconds, Timers timers)
        {
            _timers = timers;
            _timerName = name;
            DurationInSeconds = durationInSeconds;
        }

        public override void Dispose()
        {
            State = TimerState.Stopped;
            base.Dispose();
        }
        public event TimerTriggeredEventHandler Triggered
        {
            add
            {
                // Lock-free subscription: read the delegate, build the combined one, and swap it
                // in only if no other thread changed the field meanwhile; otherwise retry with the
                // value the exchange returned.
                TimerTriggeredEventHandler oldHandler;
                TimerTriggeredEventHandler newHandler = _triggered;
                do
                {
                    oldHandler = newHandler;
                    var combinedHandler = (TimerTriggeredEventHandler)Delegate.Combine(oldHandler, value);
                    newHandler = Interlocked.CompareExchange(ref _triggered, combinedHandler, oldHandler);
                } while (newHandler != oldHandler);
            }
            remove
            {
                TimerTriggeredEventHandler oldHandler;
                TimerTriggeredEventHandler newHandler = _triggered;
                do
                {
                    oldHandler = newHandler;
                    var removedHandler = (TimerTriggeredEventHandler)Delegate.Remove(oldHandler, value);
                    newHandler = Interlocked.CompareExchange(ref _triggered, removedHandler, oldHandler);
                } while (newHandler != oldHandler);
            }
        }

        public event TimerStateChangedEventHandler StateChanged
        {
            add
            {
                TimerStateChangedEventHandler oldHandler;
                TimerStateChangedEventHandler newHandler = _stateChanged;
                do
                {
                    oldHandler = newHandler;
                    var combinedHandler = (TimerStateChangedEventHandler)Delegate.Combine(oldHandler, value);
                    newHandler = Interlocked.CompareExchange(ref _stateChanged, combinedHandler, oldHandler);
                } while (newHandler != oldHandler);
            }
            remove
            {
                TimerStateChangedEventHandler oldHandler;
                TimerStateChangedEventHandler newHandler = _stateChanged;
                do
                {
                    oldHandler = newHandler;
                    var removedHandler = (TimerStateChangedEventHandler)Delegate.Remove(oldHandler, value);
                    newHandler = Interlocked.CompareExchange(ref _stateChanged, removedHandler, oldHandler);
                } while (newHandler != oldHandler);
            }
        }

        public string Name => _timerName;

        public TimerState State
        {
            get
            {
                lock (_sync)
                    return _state;
            }
            set
            {
                lock (_sync)
                {
                    // Assigning the current state again is a no-op, so no event fires and a
                    // running timer is not restarted.
                    if (_state == value)
                        return;

                    var oldValue = _state;

                    switch (value)
                    {
                        case TimerState.Stopped:
                            StopTimer();
                            _remainingSeconds = 0;
                            break;
                        case TimerState.Paused:
                            // Read before _state changes, so the getter still computes from the
                            // clock; with duration 10 and 3 seconds elapsed, 7 is stored.
                            _remainingSeconds = RemainingSeconds;
                            StopTimer();
                            break;
                        case TimerState.Running:
                            // Only a start from Stopped reloads the full duration; from Paused the
                            // stored remainder is kept, which is how Resume continues.
                            if (_state == TimerState.Stopped)
                                _remainingSeconds = _durationInSeconds;
                            StartTimer();
                            break;
                    }

                    _state = value;

                    // Handlers run while _sync is held, on whichever thread changed the state,
                    // including the platform timer thread on expiry.
                    _stateChanged?.Invoke(this, _state, oldValue);
                }
            }
        }

        public float RemainingSeconds
        {
            get
            {
                lock (_sync)
                {
                    if (_state == TimerState.Paused)
                        return _remainingSeconds;
                    if (_state == TimerState.Stopped)
                        return 0;

                    float elapsedSeconds = (float)(DateTime.UtcNow - _startTime).TotalSeconds;
                    return Math.Max(_durationInSeconds - elapsedSeconds, 0);
                }
            }
            set
            {
                // Checked before locking; zero is accepted and makes the next run expire almost at
                // once.
                if (value < 0.0)
                    throw new ArgumentOutOfRangeException(nameof(value));

                lock (_sync)
                {
                    // A running timer is rescheduled so the new platform timer's interval matches
                    // the new remainder.
                    if (_state == TimerState.Running)
                        StopTimer();

                    _remainingSeconds = value;

                    if (_state == TimerState.Running)
                        StartTimer();
                }
            }
        }

        public float DurationInSeconds
        {
            get
            {
                return _durationInSeconds;
            }
            set
            {
                // Zero and negative durations are rejected; the remainder is also reset through
                // RemainingSeconds, which reschedules a running timer.
                if (value <= 0.0)
                    throw new ArgumentOutOfRangeException(nameof(value));

                lock (_sync)
                {
                    _durationInSeconds = value;
                    RemainingSeconds = value;
                }
            }
        }

        public bool AutoRestart
        {
            get
            {
                lock (_sync)
                    return _autoRestart;
            }
            set
            {
                lock (_sync)
                    _autoRestart = value;
            }
        }

        public void Start()
        {
            // Forcing Stopped first makes Start always begin a fresh full-duration run, even when
            // the timer is already running or paused.
            State = TimerState.Stopped;
            State = TimerState.Running;
        }

        public void Stop()
        {
            State = TimerState.Stopped;
        }

        public void Pause()
        {
            State = TimerState.Paused;
        }

        public void Resume()
        {
            State = TimerState.Running;
        }

        public void Remove()
        {
            _timers.Remove(this);
        }

        private void StartTimer()
        {
            // Backdates the start so the getter agrees with the remainder: duration 10 and
            // remainder 7 give a start 3 seconds ago, so the getter reports 7 left.
            _startTime = DateTime.UtcNow - TimeSpan.FromSeconds(_durationInSeconds - _remainingSeconds);
            // The platform timer needs a positive interval, so a zero remainder becomes the
            // smallest positive double and fires almost immediately.
            var timer = new System.Timers.Timer {Interval = Math.Max(_remainingSeconds * 1000, double.Epsilon)};
            _timer = timer;
            _timer.Elapsed += (_, __) =>
            {
                lock (_sync)
                {
                    // Callbacks from a timer that was stopped or replaced are ignored by comparing
                    // against the instance captured when it was created.
                    if (_timer == null || _timer != timer)
                        return;

                    if (_autoRestart)
                    {
                        // For auto restart the run starts now with the full duration, so
                        // RemainingSeconds here yields about _durationInSeconds.
                        _startTime = DateTime.UtcNow;
                        _timer.Interval = RemainingSeconds * 1000;
                        _timer.Start();
                    }
                    else
                    {
                        // Re-enters the setter under the same lock, which Monitor allows; it
                        // disposes this platform timer and raises StateChanged.
                        State = TimerState.Stopped;
                    }
                }

                // Raised after the lock is released, on the platform timer's thread, and skipped
                // when the callback was stale.
                _triggered?.Invoke(this);
            };
            _timer.Start();
        }

        private void StopTimer()
        {
            // Clearing the field makes any callback still in flight from the old timer fail the
            // identity check in StartTimer.
            _timer?.Dispose();
            _timer = null;
        }
    }
}
