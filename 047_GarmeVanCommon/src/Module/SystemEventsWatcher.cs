/*
 * Forwards three Windows system notifications (session ending, power mode change, display settings
 * change) from Microsoft.Win32.SystemEvents to subscribers of its own static events. Start must
 * run first: it hooks private static forwarders into SystemEvents on a shared UI dispatcher, and
 * only after that do the public add accessors accept handlers. Each add or remove runs under
 * StateLock, records the handler in EventReceivers and folds it into a per-event delegate field
 * that the forwarder invokes. Stop unhooks the forwarders and disposes the dispatcher, but leaves
 * those delegate fields and EventReceivers as they are.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using GarmeVan.Common.Module.Dispatchers;

namespace GarmeVan.Common.Module
{
    public static class SystemEventsWatcher
    {
        /// <summary>
        /// Serializes Start, Stop and every subscribe or unsubscribe, so _isStarted, EventReceivers
        /// and _sharedWindowDispatcher are read and changed together.
        /// </summary>
        private static readonly object StateLock = new object();

        /// <summary>
        /// Holds one entry per add through a public event, so a handler added twice needs two
        /// removes; unsubscribing touches the delegate field only when an entry was actually
        /// removed here.
        /// </summary>
        private static readonly List<object> EventReceivers = new List<object>();

        private static bool _isStarted;

        /// <summary>
        /// Set by Start and cleared by Stop; Stop hands its only copy to the unhook callback, which
        /// disposes it.
        /// </summary>
        private static SharedWindowDispatcher _sharedWindowDispatcher;

        public static event SessionEndingEventHandler SessionEnding
        {
            // Throws InvalidOperationException unless Start has run; the other two events follow
            // the same pattern.
            add => RegisterEventReceiver(() => _SessionEnding_Add(value), value);
            remove => UnregisterEventReceiver(() => _SessionEnding_Remove(value), value);
        }

        /// <summary>
        /// Subscribed to SystemEvents once in Start; the null-conditional call reads the field
        /// once, so nothing happens when no one is subscribed.
        /// </summary>
        private static void _SessionEnding(object sender, SessionEndingEventArgs e) => _SessionEnding_Local?.Invoke(sender, e);

        private static SessionEndingEventHandler _SessionEnding_Local;

        private static void _SessionEnding_Add(SessionEndingEventHandler value) => AddHandler(ref _SessionEnding_Local, value);

        private static void _SessionEnding_Remove(SessionEndingEventHandler value) => RemoveHandler(ref _SessionEnding_Local, value);

        public static event PowerModeChangedEventHandler PowerModeChanged
        {
            add => RegisterEventReceiver(() => _PowerModeChanged_Add(value), value);
            remove => UnregisterEventReceiver(() => _PowerModeChanged_Remove(value), value);
        }

        private static void _PowerModeChanged(object sender, PowerModeChangedEventArgs e) => _PowerModeChanged_Local?.Invoke(sender, e);

        private static PowerModeChangedEventHandler _PowerModeChanged_Local;

        private static void _PowerModeChanged_Add(PowerModeChangedEventHandler value) => AddHandler(ref _PowerModeChanged_Local, value);

        private static void _PowerModeChanged_Remove(PowerModeChangedEventHandler value) => RemoveHandler(ref _PowerModeChanged_Local, value);

        public static event EventHandler DisplaySettingsChanged
        {
            add => RegisterEventReceiver(() => _DisplaySettingsChanged_Add(value), value);
            remove => UnregisterEventReceiver(() => _DisplaySettingsChanged_Remove(value), value);
        }

        private static void _DisplaySettingsChanged(object sender, EventArgs e) => _DisplaySettingsChanged_Local?.Invoke(sender, e);

        private static EventHandler _DisplaySettingsChanged_Local;

        private static void _DisplaySettingsChanged_Add(EventHandler value) => AddHandler(ref _DisplaySettingsChanged_Local, value);

        private static void _DisplaySettingsChanged_Remove(EventHandler value) => RemoveHandler(ref _DisplaySettingsChanged_Local, value);


        /// <summary>
        /// Throws if called twice without Stop in between, or when the process is not user
        /// interactive, as when running as a Windows service.
        /// </summary>
        public static void Start()
        {
            lock(StateLock)
            {
                if (_isStarted)
                    throw new InvalidOperationException($"{nameof(SystemEvents)} is already listenening for events.");
                if (!Environment.UserInteractive)
                    throw new InvalidOperationException("Can't add system event hooks when running as a Windows service. Please run GarmeVan Server in user interactive mode.");
                _isStarted = true;
                _sharedWindowDispatcher = KnownSharedDispatchers.UI();
                // The three SystemEvents subscriptions are made inside the dispatcher callback
                // rather than on the calling thread; handlers added later reach them only through
                // the private delegate fields.
                _sharedWindowDispatcher.Invoke(() =>
                {
                    SystemEvents.SessionEnding += _SessionEnding;
                    SystemEvents.PowerModeChanged += _PowerModeChanged;
                    SystemEvents.DisplaySettingsChanged += _DisplaySettingsChanged;
                });
            }
        }

        /// <summary>
        /// Does nothing when not started. Unhooking is queued with InvokeAsync and the call does
        /// not wait for it; the dispatcher disposes itself at the end of that callback.
        /// </summary>
        public static void Stop()
        {
            lock(StateLock)
            {
                if (!_isStarted)
                    return;
                _isStarted = false;
                var dispatcher = _sharedWindowDispatcher;
                _sharedWindowDispatcher = null;
                // Any exception thrown while queuing is swallowed so Stop does not fail, and the
                // watcher is already marked stopped by then.
                try
                {
                    dispatcher.InvokeAsync(() =>
                    {
                        SystemEvents.SessionEnding -= _SessionEnding;
                        SystemEvents.PowerModeChanged -= _PowerModeChanged;
                        SystemEvents.DisplaySettingsChanged -= _DisplaySettingsChanged;
                        dispatcher.Dispose();
                    });
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Adds the handler to EventReceivers before running the combine step, all under StateLock,
        /// so a concurrent Stop cannot interleave with it.
        /// </summary>
        private static void RegisterEventReceiver(Action start, object argument)
        {
            lock(StateLock)
            {
                if (!_isStarted)
                    throw new InvalidOperationException($"Can't register a {nameof(SystemEventsWatcher)} event receiver when the watcher has not been started.");
                EventReceivers.Add(argument);
                start();
            }
        }

        /// <summary>
        /// Unlike registering, this works whether or not the watcher is started; a handler that was
        /// never added, or was already removed, returns without touching the delegate field.
        /// </summary>
        private static void UnregisterEventReceiver(Action end, object argument)
        {
            lock(StateLock)
            {
                if (!EventReceivers.Remove(argument))
                    return;
                end();
            }
        }

        /// <summary>
        /// Compare-and-swap loop: read the current delegate, build the combined one, and publish it
        /// only if the field still holds what was read; otherwise retry with the value another
        /// thread wrote. Combining with a null field yields just the new handler.
        /// </summary>
        private static void AddHandler<TEventHandler>(ref TEventHandler location, TEventHandler value)
            where TEventHandler : Delegate
        {
            TEventHandler existing;
            var head = location;
            do
            {
                existing = head;
                var resultant = Delegate.Combine(existing, value);
                head = Interlocked.CompareExchange(ref location, (TEventHandler)resultant, existing);
            } while (!ReferenceEquals(head, existing));
        }

        /// <summary>
        /// Same retry loop as AddHandler, using Delegate.Remove, which removes the last matching
        /// occurrence and yields null once the list is empty.
        /// </summary>
        private static void RemoveHandler<TEventHandler>(ref TEventHandler location, TEventHandler value)
            where TEventHandler : Delegate
        {
            TEventHandler existing;
            var head = location;
            do
            {
                existing = head;
                var resultant = Delegate.Remove(existing, value);
                head = Interlocked.CompareExchange(ref location, (TEventHandler)resultant, existing);
            } while (!ReferenceEquals(head, existing));
        }
    }
}
