/*
 * Tracks whether a user is active or idle, based on sensor activity, explicit calls and timeouts
 * driven by one single-shot timer. Sensor handlers flip per-source flags, and any change in
 * whether some source is active counts as user activity. Timer expiry moves the state between
 * Active and Idle and raises an idle-imminent warning before the activity timeout. Every state
 * change, timeout setter and timer tick re-arms the timer through UpdateTimer. All mutable state
 * is guarded by one reentrant lock, and subscribers are invoked while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Logger;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using Timer = System.Timers.Timer;

namespace GarmeVan.Modules.ActivityTracker
{
    /// <summary>
    /// Public entry points and timer callbacks all take _lock, so nested calls such as TimerElapsed
    /// calling SetUserIdle re-enter the same monitor rather than blocking.
    /// </summary>
    public class ActivityTracker : IActivityTracker
    {
        /// <summary>
        /// One entry per AddActivitySource call; entries are never removed, and only their Active
        /// flags change afterwards.
        /// </summary>
        private readonly List<ActivitySource> _sources = new List<ActivitySource>();
        private readonly IContentService _contentService;
        private readonly IDevices _devices;
        private readonly ILogger _logger;
        private readonly Timer _timer;
        /// <summary>
        /// Guards the timestamps, state, flags, source list and timer settings; Monitor is
        /// reentrant, so private helpers may lock again while a caller already holds it.
        /// </summary>
        private readonly object _lock = new object();
        private int _activityTimeoutInSeconds;
        private int _idleImminentTimeoutInSeconds;
        private int _idleTimeoutInSeconds;
        /// <summary>
        /// Set once the idle warning has been raised for the current active period; it keeps the
        /// warning from repeating and is cleared, with a UserIdleImminentRemoved notification, on
        /// any later idle or active call.
        /// </summary>
        private bool _isUserIdleImminent;
        /// <summary>
        /// Last seen value of "some source is active", compared in UpdateState so that only changes
        /// of that value are treated as activity.
        /// </summary>
        private bool _isSourceActive;
        /// <summary>
        /// Start of the current idle period; the idle timeout countdown in UpdateTimer and
        /// TimerElapsed is measured from here.
        /// </summary>
        private DateTime _idleSinceUtc;
        /// <summary>
        /// Time of the last activity; it is refreshed on every SetUserActive, so the activity
        /// timeout counts from the latest activity, not from the start of the session.
        /// </summary>
        private DateTime _activeSinceUtc;
        /// <summary>
        /// Replaced with a new value each time the user becomes idle, so the idle log carries the
        /// ending session and the next active log carries the new one.
        /// </summary>
        private Guid _currentSessionId = Guid.NewGuid();
        private ActivityState _currentState;
        private UserIdleEventHandler _userIdleHandlers;
        private UserActiveEventHandler _userActiveHandlers;
        private UserIdleImminentEventHandler _userIdleImminentHandlers;
        private UserIdleImminentRemovedEventHandler _userIdleImminentRemovedHandlers;
        private UserActiveEventHandler _userActivityDetectedHandlers;

        public ActivityTracker(IContentService contentService, ILogger logger, IDevices devices)
        {
            _logger = logger;
            _devices = devices;
            _contentService = contentService;
            _activeSinceUtc = DateTime.UtcNow;
            _idleSinceUtc = DateTime.UtcNow;
            // AutoReset is false, so each arming fires once; the timer stays stopped until
            // UpdateTimer first arms it, which happens on a timeout setter or a state change.
            _timer = new Timer { Enabled = false, AutoReset = false };
            _timer.Elapsed += TimerElapsed;
        }

        public Guid CurrentSessionId
        {
            get => _currentSessionId;
            private set => _currentSessionId = value;
        }

        public event UserIdleEventHandler UserIdle
        {
            // Lock-free subscription: it reads the current delegate, builds the combined one and
            // swaps it in only if the field still holds what was read, retrying otherwise. The
            // other event accessors below use the same loop with Delegate.Combine or
            // Delegate.Remove.
            add
            {
                UserIdleEventHandler oldHandler;
                UserIdleEventHandler currentHandler = _userIdleHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserIdleEventHandler newHandler = (UserIdleEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userIdleHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                UserIdleEventHandler oldHandler;
                UserIdleEventHandler currentHandler = _userIdleHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserIdleEventHandler newHandler = (UserIdleEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userIdleHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        public event UserActiveEventHandler UserActive
        {
            add
            {
                UserActiveEventHandler oldHandler;
                UserActiveEventHandler currentHandler = _userActiveHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserActiveEventHandler newHandler = (UserActiveEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userActiveHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                UserActiveEventHandler oldHandler;
                UserActiveEventHandler currentHandler = _userActiveHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserActiveEventHandler newHandler = (UserActiveEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userActiveHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        public event UserIdleImminentEventHandler UserIdleImminent
        {
            add
            {
                UserIdleImminentEventHandler oldHandler;
                UserIdleImminentEventHandler currentHandler = _userIdleImminentHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserIdleImminentEventHandler newHandler = (UserIdleImminentEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userIdleImminentHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                UserIdleImminentEventHandler oldHandler;
                UserIdleImminentEventHandler currentHandler = _userIdleImminentHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserIdleImminentEventHandler newHandler = (UserIdleImminentEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userIdleImminentHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        public event UserIdleImminentRemovedEventHandler UserIdleImminentRemoved
        {
            add
            {
                UserIdleImminentRemovedEventHandler oldHandler;
                UserIdleImminentRemovedEventHandler currentHandler = _userIdleImminentRemovedHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserIdleImminentRemovedEventHandler newHandler = (UserIdleImminentRemovedEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userIdleImminentRemovedHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                UserIdleImminentRemovedEventHandler oldHandler;
                UserIdleImminentRemovedEventHandler currentHandler = _userIdleImminentRemovedHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserIdleImminentRemovedEventHandler newHandler = (UserIdleImminentRemovedEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userIdleImminentRemovedHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        public event UserActiveEventHandler UserActivityDetected
        {
            add
            {
                UserActiveEventHandler oldHandler;
                UserActiveEventHandler currentHandler = _userActivityDetectedHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserActiveEventHandler newHandler = (UserActiveEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userActivityDetectedHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                UserActiveEventHandler oldHandler;
                UserActiveEventHandler currentHandler = _userActivityDetectedHandlers;
                do
                {
                    oldHandler = currentHandler;
                    UserActiveEventHandler newHandler = (UserActiveEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _userActivityDetectedHandlers, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        public bool IsUserActive => _currentState == ActivityState.Active;

        public bool IsUserIdle => _currentState == ActivityState.Idle;

        public int ElapsedIdleTimeInSeconds
        {
            get
            {
                lock (_lock)
                {
                    return (int)(DateTime.UtcNow - _activeSinceUtc).TotalSeconds;
                }
            }
        }

        public int ElapsedActiveTimeInSeconds
        {
            get
            {
                lock (_lock)
                {
                    return (int)(DateTime.UtcNow - _idleSinceUtc).TotalSeconds;
                }
            }
        }

        public int ActivityTimeoutInSeconds
        {
            get => _activityTimeoutInSeconds;
            set
            {
                lock (_lock)
                {
                    // Negative values are clamped to 0, and 0 disables this timeout in both
                    // UpdateTimer and TimerElapsed; the timer is re-armed at once so the new value
                    // takes effect immediately.
                    _activityTimeoutInSeconds = Math.Max(0, value);
                    UpdateTimer();
                }
            }
        }

        public int IdleTimeoutInSeconds
        {
            get => _idleTimeoutInSeconds;
            set
            {
                lock (_lock)
                {
                    _idleTimeoutInSeconds = Math.Max(0, value);
                    UpdateTimer();
                }
            }
        }

        public int IdleImminentTimeoutInSeconds
        {
            get => _idleImminentTimeoutInSeconds;
            set
            {
                lock (_lock)
                {
                    _idleImminentTimeoutInSeconds = Math.Max(0, value);
                    UpdateTimer();
                }
            }
        }

        /// <summary>
        /// Public entry point; it passes its own name as the reason, which is written to the
        /// verbose log.
        /// </summary>
        public void SetUserIdle()
        {
            SetUserIdle(nameof(SetUserIdle));
        }

        private void SetUserIdle(string reason)
        {
            lock (_lock)
            {
                // The imminent warning is withdrawn even when the user is already idle, before the
                // early return below.
                if (_isUserIdleImminent)
                {
                    _isUserIdleImminent = false;
                    _userIdleImminentRemovedHandlers?.Invoke();
                }

                // Calling this while already idle changes no state, logs nothing and does not
                // re-arm the timer.
                if (IsUserIdle)
                {
                    return;
                }

                _currentState = ActivityState.Idle;
                _idleSinceUtc = DateTime.UtcNow;
                // The reported time runs from the last activity to now, floored to whole seconds;
                // for example 93.7 s reports 93.
                var idleTimeInSeconds = (int)Math.Floor(DateTime.UtcNow.Subtract(_activeSinceUtc).TotalSeconds);

                Dictionary<string, string> info = new Dictionary<string, string>
                {
                    { KioskSessionInfo.Keys.ActiveTime, idleTimeInSeconds.ToString() },
                    { KioskSessionInfo.Keys.SessionId, CurrentSessionId.ToString() }
                };
                _logger.Info($"User is now idle after an activity time of {idleTimeInSeconds} s.", LogCode.KioskSessionInfo, LogType.ActivityTrackerUserBecameInactive, info);

                if (reason != null)
                {
                    _logger.Verbose("Idle Reason: " + reason);
                }

                // The new session id is created after logging, so the idle log entry still carries
                // the id of the session that just ended.
                CurrentSessionId = Guid.NewGuid();
                _contentService.SetIsUserActive(false);
                _userIdleHandlers?.Invoke(idleTimeInSeconds);

                // Re-arms the timer against the idle timeout, now counted from _idleSinceUtc.
                UpdateTimer();
            }
        }

        public void SetUserActive()
        {
            SetUserActive(nameof(SetUserActive));
        }

        private void SetUserActive(string reason)
        {
            lock (_lock)
            {
                if (_isUserIdleImminent)
                {
                    _logger.Verbose("Canceled idle countdown.");
                    _isUserIdleImminent = false;
                    _userIdleImminentRemovedHandlers?.Invoke();
                }

                // Repeated activity while already active only restarts the countdown and raises
                // UserActivityDetected; it does not log, notify the content service or raise
                // UserActive.
                if (_currentState == ActivityState.Active)
                {
                    _activeSinceUtc = DateTime.UtcNow;
                    _userActivityDetectedHandlers?.Invoke();
                    UpdateTimer();
                    return;
                }

                // UserActivityDetected is raised on both paths, before UserActive on this one, so
                // its subscribers see every activity, including the transition out of idle.
                _currentState = ActivityState.Active;
                _activeSinceUtc = DateTime.UtcNow;
                _userActivityDetectedHandlers?.Invoke();

                Dictionary<string, string> info = new Dictionary<string, string>
                {
                    { KioskSessionInfo.Keys.SessionId, CurrentSessionId.ToString() }
                };
                // The session id logged here is the one created when the user last went idle.
                _logger.Info("User is now active again.", LogCode.KioskSessionInfo, LogType.ActivityTrackerUserBecameActive, info);

                if (reason != null)
                {
                    _logger.Verbose("User Active Reason: " + reason);
                }

                _contentService.SetIsUserActive(true);
                _userActiveHandlers?.Invoke();

                // Restarts the activity countdown from the just-reset _activeSinceUtc, targeting
                // the imminent point first when that is configured.
                UpdateTimer();
            }
        }

        public void AddActivitySource(ActivitySourceConfig config)
        {
            lock (_lock)
            {
                var source = new ActivitySource();
                _sources.Add(source);

                // Runs under the lock before the sensor handlers are attached, so no sensor
                // callback can interleave with adding the source.
                UpdateState(nameof(AddActivitySource));

                AddActivationSensorHandlers(config, source);
                AddDeactivationSensorHandlers(config, source);
            }
        }

        /// <summary>
        /// With AutoReset off, this runs once per arming and always ends by re-arming through
        /// UpdateTimer, so the timer keeps running as long as some timeout applies to the state
        /// reached.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;

                switch (_currentState)
                {
                    // In the Idle state, reaching the idle timeout makes the user active again,
                    // which starts a new activity countdown.
                    case ActivityState.Idle when IdleTimeoutInSeconds > 0 && (now - _idleSinceUtc).TotalSeconds >= IdleTimeoutInSeconds:
                        SetUserActive(nameof(TimerElapsed));
                        break;
                    case ActivityState.Active when ActivityTimeoutInSeconds > 0:
                        {
                            var activityTime = now - _activeSinceUtc;

                            // Example with ActivityTimeout 60 and IdleImminentTimeout 10: a tick
                            // at 50 s takes the else branch and raises the warning; the tick at 60
                            // s reaches the timeout and goes idle.
                            if (activityTime.TotalSeconds >= ActivityTimeoutInSeconds)
                            {
                                SetUserIdle(nameof(TimerElapsed));
                            }
                            else if (!_isUserIdleImminent && IdleImminentTimeoutInSeconds > 0 && IdleImminentTimeoutInSeconds < ActivityTimeoutInSeconds && activityTime.TotalSeconds >= ActivityTimeoutInSeconds - IdleImminentTimeoutInSeconds)
                            {
                                _isUserIdleImminent = true;
                                // Whole seconds since the last activity, for example 50; the
                                // remaining time is then 60 - 50 = 10, floored at 0 in case the
                                // tick ran late.
                                var noLongerActiveSince = (int)Math.Floor(DateTime.UtcNow.Subtract(_activeSinceUtc).TotalSeconds);
                                var remainingTimeInSeconds = Math.Max(0, ActivityTimeoutInSeconds - noLongerActiveSince);
                                _logger.Verbose($"User did not interact for a while, {remainingTimeInSeconds} s until idle.");
                                _userIdleImminentHandlers?.Invoke(noLongerActiveSince, remainingTimeInSeconds);
                            }

                            break;
                        }
                }

                UpdateTimer();
            }
        }

        /// <summary>
        /// Computes when the next timeout check is due and arms or stops the single-shot timer
        /// accordingly; it is called after every change to state, timestamps or timeout values.
        /// </summary>
        private void UpdateTimer()
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                // It stays null when the current state has no enabled timeout, which stops the
                // timer.
                TimeSpan? remainingTime = null;

                switch (_currentState)
                {
                    case ActivityState.Idle:
                        {
                            if (IdleTimeoutInSeconds > 0)
                            {
                                var elapsedTime = now - _idleSinceUtc;
                                remainingTime = TimeSpan.FromSeconds(IdleTimeoutInSeconds) - elapsedTime;
                            }

                            break;
                        }
                    case ActivityState.Active:
                        {
                            if (ActivityTimeoutInSeconds > 0)
                            {
                                var elapsedTime = now - _activeSinceUtc;
                                remainingTime = TimeSpan.FromSeconds(ActivityTimeoutInSeconds) - elapsedTime;

                                // Before the warning is raised, the timer targets the imminent
                                // point instead of the timeout itself. Example: timeout 60, lead
                                // 10, 20 s elapsed gives 40 s to timeout, but 50 - 20 = 30 s to
                                // the warning. After the warning, the same 60 s at 50 s elapsed
                                // gives 10 s.
                                if (!_isUserIdleImminent && IdleImminentTimeoutInSeconds > 0 && IdleImminentTimeoutInSeconds < ActivityTimeoutInSeconds)
                                {
                                    remainingTime = TimeSpan.FromSeconds(ActivityTimeoutInSeconds - IdleImminentTimeoutInSeconds) - elapsedTime;
                                }
                            }

                            break;
                        }
                }

                if (remainingTime != null)
                {
                    // A deadline that has already passed makes the interval zero or negative; the
                    // floor of 1 ms makes the timer fire almost at once instead of rejecting the
                    // value.
                    _timer.Interval = Math.Max(1, (int)remainingTime.Value.TotalMilliseconds);
                    _timer.Start();
                }
                else
                {
                    _timer.Stop();
                }
            }
        }

        /// <summary>
        /// Must be called under _lock. It compares whether any source is now active with the last
        /// value seen; any change, from inactive to active or back, counts as user activity.
        /// </summary>
        private void UpdateState(string reason)
        {
            var newState = _sources.Any(s => s.Active);

            if (newState == _isSourceActive)
            {
                return;
            }

            SetUserActive(reason);

            // Updated after SetUserActive, so the next comparison uses the value that triggered
            // this call.
            _isSourceActive = newState;
        }

        /// <summary>
        /// A sensor name that does not resolve to an ISensor is logged and skipped, so that source
        /// simply gets fewer triggers.
        /// </summary>
        private void AddDeactivationSensorHandlers(ActivitySourceConfig config, ActivitySource source)
        {
            foreach (var sensorInfo in config.DeactivationSensors)
            {
                var sensor = _devices.FindByName(sensorInfo.Name) as ISensor;

                if (sensor == null)
                {
                    _logger.Warn("Unable to find Sensor " + sensorInfo.Name + "! ActivityTracker will be unable to detect idle times...");
                    continue;
                }

                AddHandlers(source, sensor, false);
            }
        }

        private void AddActivationSensorHandlers(ActivitySourceConfig config, ActivitySource source)
        {
            foreach (var sensorInfo in config.ActivationSensors)
            {
                var sensor = _devices.FindByName(sensorInfo.Name) as ISensor;

                if (sensor == null)
                {
                    _logger.Warn("Unable to find Sensor " + sensorInfo.Name + "! ActivityTracker will be unable to detect idle times...");
                    continue;
                }

                AddHandlers(source, sensor, true);
            }
        }

        /// <summary>
        /// A sensor that exposes activity events is hooked to those events; any other sensor counts
        /// every raw data sample as a trigger. Subscriptions are never removed.
        /// </summary>
        private void AddHandlers(ActivitySource source, ISensor sensor, bool isActivationSensor)
        {
            if (sensor is IActivityEventSource eventSource)
            {
                eventSource.ActivityDetected += (_) => HandleActivity();
            }
            else
            {
                sensor.RawDataGenerated += (sender, value) => HandleActivity();
            }

            // Runs on whatever thread the sensor raises its event on, so it takes the lock before
            // changing the source flag.
            void HandleActivity()
            {
                lock (_lock)
                {
                    // Activation sensors mark their source active and deactivation sensors mark it
                    // inactive. Repeated triggers of the same kind leave the aggregate unchanged,
                    // and UpdateState then does nothing.
                    source.Active = isActivationSensor;

                    UpdateState(nameof(AddHandlers) + " (" + sensor.Name + " was triggered)");
                }
            }
        }

        /// <summary>
        /// Holds one mutable flag per configured source; the tracker reads it only through the Any
        /// check in UpdateState.
        /// </summary>
        private sealed class ActivitySource
        {
            public bool Active { get; set; }
        }
    }
}
