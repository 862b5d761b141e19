/*
 * Keeps a collection of timers with unique names and republishes each timer's Triggered and
 * StateChanged events as collection-wide events that carry the originating timer. Create, Find,
 * All, Remove and Dispose all take _sync. Create and Remove call Find while already holding that
 * lock, which works because Monitor locks are re-entrant. Each timer gets a reference back to this
 * collection, so a timer's own Remove goes through here, where it is disposed before it is dropped
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarmeVan.Modules.Contracts.Timers;
using ITimer = GarmeVan.Modules.Contracts.Timers.ITimer;

namespace GarmeVan.Modules.Timers
{
    public class Timers : ITimers
    {
        private readonly object _sync = new object();
        private readonly List<ITimer> _timers = new List<ITimer>();
        private TimerTriggeredEventHandler _triggered;
        private TimerStateChangedEventHandler _stateChanged;

        public Timers()
        {

        }

        public void Dispose()
        {
            lock (_sync)
            {
                // Iterates a copy, because each Dispose raises StateChanged, which is forwarded
                // through this collection's event while the lock is held; the cast expects every
                // entry to have come from Create.
                foreach (var timer in _timers.ToArray())
                    ((Timer)timer).Dispose();
                _timers.Clear();
            }
        }

        public event TimerTriggeredEventHandler Triggered
        {
            add
            {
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


        public ITimer Find(string name)
        {
            lock (_sync)
                return _timers.FirstOrDefault(t => t.Name == name);
        }

        public ITimer[] All
        {
            get
            {
                lock (_sync)
                    return _timers.ToArray();
            }
        }

        public ITimer Create(string name, float durationInSeconds)
        {
            lock (_sync)
            {
                // Names must be unique; a duplicate throws and nothing is added.
                if (Find(name) != null)
                    throw new ArgumentException(nameof(Timers) + " contains already a timer named " + name + ".");

                var timer = new Timer(name, durationInSeconds, this);
                // The forwarders capture the new timer and read _triggered and _stateChanged only
                // when they fire, so subscribers added later still receive events.
                timer.Triggered += _ => _triggered?.Invoke(timer);
                timer.StateChanged += (_, newState, oldState) => _stateChanged?.Invoke(timer, newState, oldState);
                _timers.Add(timer);
                return timer;
            }
        }

        public void Remove(ITimer timer)
        {
            lock (_sync)
            {
                // Matches by name, so whichever timer here has the argument's name is removed; an
                // unknown name returns quietly.
                var itimer = (Timer)Find(timer.Name);
                if (itimer is null)
                    return;

                // Disposed first, so the timer is stopped and its final state change is published
                // before it leaves the list.
                itimer.Dispose();
                _timers.Remove(itimer);
            }
        }
    }
}
