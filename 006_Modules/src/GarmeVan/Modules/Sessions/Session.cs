/*
 * Runs a named session through begin, ending and end, and while it ends it runs registered cleanup
 * handlers in stages from the highest priority down. End marks the session as ending, schedules
 * every handler and starts the top eligible priority group. Each handler that finishes or is
 * removed goes through OnCleanupProgressed, which restarts the timeout and either starts the next
 * group or ends the session once all handlers are finished. If no progress happens for 30 seconds,
 * the timer forces the remaining handlers to finish and ends the session with a timeout. Every
 * piece of state is guarded by m_syncRoot, and the async wrappers finish when the matching
 * SessionBegin or SessionEnd event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using JsonRPC;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;

namespace GarmeVan.Modules.Sessions
{
    public partial class Session : RPCLifeTimeAwareInstance, ISession
    {
        /// <summary>
        /// Time allowed without cleanup progress before the end is forced. ResetTimer restarts this
        /// window on each progress step, so it is not a limit on the total time spent ending.
        /// </summary>
        private static readonly TimeSpan s_waitForCleanup = TimeSpan.FromSeconds(30);

        private readonly ILogger m_logger;
        private readonly IResources m_resources;
        private readonly List<SessionCleanupHandler> m_cleanupHandlers = new List<SessionCleanupHandler>();
        /// <summary>
        /// Resources that are removed through a generated cleanup handler when the session ends.
        /// Each entry pairs the resource with that handler so either can be found from the other.
        /// </summary>
        private readonly List<ResourceCleanupEntry> m_resourcesToRemoveWhenEnding = new List<ResourceCleanupEntry>();
        private readonly Object m_syncRoot = new Object();
        private bool m_isActive;
        private bool m_isEnding;
        private Timer m_timer;
        /// <summary>
        /// Priority of the cleanup group now running. End resets it to Int32.MaxValue so the first
        /// RequestCleanup picks a group from scratch.
        /// </summary>
        private int m_currentCleanupPriority = Int32.MaxValue;
        /// <summary>
        /// Set when Begin or Restart is called during an end. UpdateActiveState then calls Begin
        /// again once the end completes.
        /// </summary>
        private bool m_restartAfterSessionEnd;
        private readonly String m_name;

        public Session(String name, ILogger logger, IResources resources)
        {
            m_name = name;
            m_logger = logger;
            m_resources = resources;
        }

        public event SessionEndingEventHandler PreSessionEnding;

        public event SessionEndingEventHandler SessionEnding;

        public event SessionBeginEventHandler PreSessionBegin;

        public event SessionBeginEventHandler SessionBegin;

        public event SessionEndEventHandler PreSessionEnd;

        public event SessionEndEventHandler SessionEnd;

        public event SessionTimeoutEventHandler Timeout;

        public String Name
        {
            get { return m_name; }
        }

        public Boolean IsActive
        {
            get { lock (m_syncRoot) return m_isActive; }
        }

        public Boolean IsEnding
        {
            get { lock (m_syncRoot) return m_isEnding; }
        }

        /// <summary>
        /// If the session is inactive, Begin raises SessionBegin synchronously inside the lock, so
        /// the task is already complete when it is returned. If the session is ending, Begin only
        /// sets the restart flag, and the task completes when the session begins again after the
        /// end.
        /// </summary>
        public Task BeginAsync()
        {
            lock (m_syncRoot)
            {
                if (IsActive && !IsEnding)
                    return Task.CompletedTask;

                var tsc = new TaskCompletionSource<Object>();
                SessionBegin += SessionBeginEventHandler;
                Begin();

                return tsc.Task;

                void SessionBeginEventHandler()
                {
                    SessionBegin -= SessionBeginEventHandler;
                    tsc.SetResult(null);
                }
            }
        }

        /// <summary>
        /// The task completes when SessionEnd fires. That is immediate if every handler is already
        /// finished. If an end is already in progress, End returns early and the task still
        /// completes when that end finishes.
        /// </summary>
        public Task EndAsync()
        {
            lock (m_syncRoot)
            {
                if (!IsActive)
                    return Task.CompletedTask;

                var tsc = new TaskCompletionSource<Object>();
                SessionEnd += SessionEndEventHandler;
                End();

                return tsc.Task;

                void SessionEndEventHandler()
                {
                    SessionEnd -= SessionEndEventHandler;
                    tsc.SetResult(null);
                }
            }
        }

        /// <summary>
        /// The task waits for SessionBegin, not SessionEnd, so it completes only after
        /// UpdateActiveState has ended the session and called Begin again.
        /// </summary>
        public Task RestartAsync()
        {
            lock (m_syncRoot)
            {
                if (IsEnding || !IsActive)
                    return Task.CompletedTask;

                var tsc = new TaskCompletionSource<Object>();
                SessionBegin += SessionBeginEventHandler;
                Restart();

                return tsc.Task;

                void SessionBeginEventHandler()
                {
                    SessionBegin -= SessionBeginEventHandler;
                    tsc.SetResult(null);
                }
            }
        }

        public void Begin()
        {
            lock (m_syncRoot)
            {
                // Begin during an end is deferred instead of ignored.
                if (m_isEnding)
                {
                    m_restartAfterSessionEnd = true;
                    return;
                }

                if (m_isActive)
                    return;

                m_isActive = true;
                m_restartAfterSessionEnd = false;
                m_logger.Debug($"Session '{Name}' has begun...");

                PreSessionBegin?.Invoke();
                SessionBegin?.Invoke();
            }
        }

        /// <summary>
        /// Ending runs in this order: schedule every handler, start the first priority group,
        /// detach the remove-when-ending resources, raise the Ending events, then either end at
        /// once or arm the timeout.
        /// </summary>
        public void End()
        {
            lock (m_syncRoot)
            {
                if (m_isEnding || !m_isActive)
                    return;

                m_isEnding = true;
                m_logger.Verbose($"Session '{Name}' is now ending...");

                foreach (var cleanupHandler in m_cleanupHandlers)
                    cleanupHandler.ScheduleCleanup();

                // Resetting here means RequestCleanup chooses its group from the handlers' own
                // priorities, not from a level left over from an earlier end.
                m_currentCleanupPriority = Int32.MaxValue;

                RequestCleanup();
                // After this loop, removing one of these resources no longer goes through
                // RemoveResourceToRemoveWhenEnding. Their generated handlers stay in
                // m_cleanupHandlers and are cleaned up with the others.
                foreach (var entry in m_resourcesToRemoveWhenEnding)
                    entry.Resource.Removed -= RemoveResourceToRemoveWhenEnding;
                m_resourcesToRemoveWhenEnding.Clear();

                PreSessionEnding?.Invoke();
                SessionEnding?.Invoke();

                if (AreAllCleanupHandlersFinished())
                {
                    UpdateActiveState(false);
                }
                else
                {
                    // AutoReset is false below, so this fires at most once, unless ResetTimer
                    // restarts it.
                    m_timer = new Timer(s_waitForCleanup.TotalMilliseconds);
                    m_timer.Elapsed += (sender, args) =>
                    {
                        lock (m_syncRoot)
                        {
                            m_logger.Warn($"Session '{Name}' end timeout reached ({GetUnfinishedCleanupHandlersNames()}), checking for cleanup handlers still blocking session end");

                            // The loop works on a copy because RemoveCleanupHandler changes
                            // m_cleanupHandlers during iteration. External handlers that were
                            // never scheduled are started and removed. Every other handler is
                            // marked finished so the end can complete.
                            foreach (var cleanupHandler in m_cleanupHandlers.ToArray())
                            {
                                if (cleanupHandler is ExternalProvidedSessionCleanupHandler externalHandler && !externalHandler.IsCleanupScheduled())
                                {
                                    externalHandler.TryStartCleanup();
                                    RemoveCleanupHandler(externalHandler);
                                }
                                else
                                {
                                    cleanupHandler.IsFinished = true;
                                }
                            }

                            // UpdateActiveState returns early if the session is already inactive,
                            // so running this after any end triggered inside the loop does nothing
                            // more.
                            UpdateActiveState(true);
                        }
                    };
                    m_timer.AutoReset = false;
                    m_timer.Enabled = true;
                }
            }
        }

        public ISessionCleanupHandler[] CleanupHandlers
        {
            get { lock (m_syncRoot) return m_cleanupHandlers.ToArray<ISessionCleanupHandler>(); }
        }

        public void Restart()
        {
            lock (m_syncRoot)
            {
                if (m_isEnding || !m_isActive)
                    return;

                m_restartAfterSessionEnd = true;

                End();
            }
        }

        public ISessionCleanupHandler CreateCleanupHandler(String name, Int32 priority)
        {
            return CreateCleanupHandler_Internal(name, priority, false, true);
        }

        private ISessionCleanupHandler CreateCleanupHandler_ExternalProvidedHandler(String name, Int32 priority)
        {
            return CreateCleanupHandler_Internal(name, priority, true, true);
        }

        /// <summary>
        /// If the current RPC caller exposes a process id, the handler is added to that process's
        /// resource through AddResourceToRemove. If there is no such caller or m_resources is null,
        /// no resource is attached.
        /// </summary>
        private ISessionCleanupHandler CreateCleanupHandler_Internal(String name, Int32 priority, Boolean isExternalProvidedHandler, Boolean createResource)
        {
            lock (m_syncRoot)
            {
                IResource resource = null;

                if (createResource)
                {
                    if (ClientConnection.Current is IClientConnectionProcessIdProvider caller)
                        resource = m_resources?.CreateOrGetProcessResource(caller.ProcessId);
                }

                SessionCleanupHandler cleanupHandler;
                if (isExternalProvidedHandler)
                {
                    cleanupHandler = new ExternalProvidedSessionCleanupHandler(this, name, priority);
                }
                else
                {
                    cleanupHandler = new SessionCleanupHandler(this, name, priority);
                }
                resource?.AddResourceToRemove(cleanupHandler);

                // The Finished subscription is the path by which a completed handler moves the end
                // forward.
                cleanupHandler.Finished += OnHandlerCleanupFinished;
                m_cleanupHandlers.Add(cleanupHandler);

                return cleanupHandler;
            }
        }

        /// <summary>
        /// The cast throws for any ISessionCleanupHandler that is not a SessionCleanupHandler. A
        /// handler that is not in the list returns early, so removing it twice is harmless. Logging
        /// and progress run outside the lock.
        /// </summary>
        public void RemoveCleanupHandler(ISessionCleanupHandler handler)
        {
            lock (m_syncRoot)
            {
                if (!m_cleanupHandlers.Remove((SessionCleanupHandler)handler))
                    return;

                handler.Finished -= OnHandlerCleanupFinished;
            }

            // Read before removal so the log shows whether the handler had finished before it was
            // removed.
            var wasFinished = handler.IsFinished;

            ((IResource)handler).Remove();

            if (!wasFinished)
            {
                if (handler is SessionCleanupHandler sessionCleanupHandler && sessionCleanupHandler.IsCleanupScheduled())
                    m_logger.Verbose($"Cleanup Handler '{handler.Name}' with priority {handler.Priority} on session '{Name}' was removed, but a resource has been scheduled for removal first and will finish the cleanup when eventually removed");
                else
                    m_logger.Verbose($"Cleanup Handler '{handler.Name}' with priority {handler.Priority} on session '{Name}' was removed");
            }

            // Removing a handler can unblock the current priority group, so the end is re-checked
            // just as it is when a handler finishes.
            OnCleanupProgressed();
        }

        /// <summary>
        /// Duplicate resources are ignored, and a resource added during an end is removed at once.
        /// Otherwise a generated external handler named after the resource Id removes the resource
        /// when asked to clean up, then removes itself.
        /// </summary>
        public void AddResourcesToRemoveWhenEnding(IResource resource, int priority)
        {
            lock (m_syncRoot)
            {
                if (m_resourcesToRemoveWhenEnding.Any(e => e.Resource == resource))
                    return;

                if (m_isEnding)
                {
                    resource.Remove();
                    return;
                }

                // If the resource is removed by other means first, this drops its entry and its
                // generated handler.
                resource.Removed += RemoveResourceToRemoveWhenEnding;

                var handler = CreateCleanupHandler_Internal(resource.Id, priority, true, false);
                handler.NeedsCleanup += async requestingHandler =>
                {
                    await resource.Remove();
                    ((IResource)handler).Remove();
                };

                m_resourcesToRemoveWhenEnding.Add(new ResourceCleanupEntry { Resource = resource, CleanupHandler = handler });
            }
        }

        /// <summary>
        /// Raised through the Removed event or called directly. It unsubscribes the resource and
        /// removes its generated handler, and does nothing for an unknown resource.
        /// </summary>
        public void RemoveResourceToRemoveWhenEnding(IResource resource)
        {
            lock (m_syncRoot)
            {
                var itemToRemove = m_resourcesToRemoveWhenEnding.FirstOrDefault(e => e.Resource == resource);

                if (itemToRemove == null)
                    return;

                itemToRemove.Resource.Removed -= RemoveResourceToRemoveWhenEnding;
                ((IResource)itemToRemove.CleanupHandler).Remove();

                m_resourcesToRemoveWhenEnding.Remove(itemToRemove);
            }
        }

        public IResource[] ResourcesToRemoveWhenEnding
        {
            get { lock (m_syncRoot) return m_resourcesToRemoveWhenEnding.Select(e => e.Resource).ToArray(); }

        }

        private class ResourceCleanupEntry
        {
            public IResource Resource;
            public ISessionCleanupHandler CleanupHandler;
        }

        /// <summary>
        /// The next group is not started while any handler at the current priority is unfinished.
        /// Example: with handlers at priorities 10, 10 and 5 that IsEligible accepts, the first
        /// call starts both 10s and sets the current priority to 10. Once both are finished, a
        /// later call starts the 5.
        /// </summary>
        private void RequestCleanup()
        {
            if (m_cleanupHandlers.Any(ShouldCleanup))
                return;

            // Takes the handlers that IsEligible accepts for the current priority, groups them by
            // priority and keeps only the highest group.
            var currentCleanupHandlers = m_cleanupHandlers.Where(e => NeedsCleanup(e)).GroupBy(e => e.Priority).OrderByDescending(e => e.Key).FirstOrDefault()?.ToArray();
            if (currentCleanupHandlers == null || currentCleanupHandlers.Length == 0)
                return;

            m_currentCleanupPriority = currentCleanupHandlers[0].Priority;
            foreach (var handler in currentCleanupHandlers)
            {
                m_logger.Verbose($"Cleanup Handler '{handler.Name}' with priority {handler.Priority} on session '{Name}' is requested to cleanup");
                handler.TryStartCleanup();
            }
        }

        /// <summary>
        /// Clears both flags and disposes the timer before raising PreSessionEnd, SessionEnd and
        /// then Timeout, if any. Begin runs last, so listeners see the end before any restart's
        /// SessionBegin.
        /// </summary>
        private void UpdateActiveState(Boolean sessionEndedDueToTimeout)
        {
            if (!m_isActive)
                return;

            m_isEnding = false;
            m_isActive = false;

            if (sessionEndedDueToTimeout)
                m_logger.Warn($"Session '{Name}' has ended (time out of {s_waitForCleanup})");
            else
                m_logger.Debug($"Session '{Name}' has ended...");

            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Close();
                m_timer.Dispose();
                m_timer = null;
            }

            PreSessionEnd?.Invoke();
            SessionEnd?.Invoke();

            if (sessionEndedDueToTimeout)
                Timeout?.Invoke();

            if (m_restartAfterSessionEnd)
                Begin();
        }

        private void OnHandlerCleanupFinished(ISessionCleanupHandler handler)
        {
            m_logger.Verbose($"Cleanup Handler '{handler.Name}' with priority {handler.Priority} on session '{Name}' has finished cleanup");
            OnCleanupProgressed();
        }

        private Boolean AreAllCleanupHandlersFinished()
        {
            lock (m_syncRoot)
                return m_cleanupHandlers.All(e => e.IsFinished);
        }

        /// <summary>
        /// Does nothing outside an end. During an end it either finishes the session or moves on to
        /// the next priority group.
        /// </summary>
        private void CheckPendingCleanups()
        {
            lock (m_syncRoot)
            {
                if (!m_isEnding)
                    return;

                if (AreAllCleanupHandlersFinished())
                {
                    UpdateActiveState(false);
                }
                else
                {
                    RequestCleanup();
                }
            }
        }

        private void OnCleanupProgressed()
        {
            ResetTimer();
            CheckPendingCleanups();
        }

        /// <summary>
        /// Stop followed by Start restarts the full 30 seconds. A timer that has already fired is
        /// disabled and is left alone.
        /// </summary>
        private void ResetTimer()
        {
            lock (m_syncRoot)
            {
                if (m_timer == null || !m_timer.Enabled)
                    return;

                m_timer.Stop();
                m_timer.Start();
            }
        }

        private String GetUnfinishedCleanupHandlersNames()
        {
            var cleanupHandlers = m_cleanupHandlers.Where(e => !e.IsFinished).OrderByDescending(e => e.Priority).Select(e => e.Name).ToArray();

            // If no handler is unfinished, the timeout warning shows "<Unknown>".
            return cleanupHandlers.Length > 0 ? String.Join(", ", cleanupHandlers) : "<Unknown>";
        }

        /// <summary>
        /// Matches unfinished handlers in the running group. Any single match makes RequestCleanup
        /// wait.
        /// </summary>
        private Boolean ShouldCleanup(SessionCleanupHandler cleanupHandler)
        {
            return cleanupHandler.Priority == m_currentCleanupPriority && !cleanupHandler.IsFinished;
        }

        private Boolean NeedsCleanup(SessionCleanupHandler cleanupHandler)
        {
            return cleanupHandler.IsEligible(m_currentCleanupPriority);
        }
    }
}
