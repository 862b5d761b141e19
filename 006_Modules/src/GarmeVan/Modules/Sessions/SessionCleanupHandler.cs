/*
 * Tracks the cleanup state of one participant in a session's cleanup, so the session can schedule
 * work, start it and learn when it ends. ScheduleCleanup arms the handler. TryStartCleanup then
 * raises NeedsCleanup once on the thread pool, and Finish raises Finished once the subscriber is
 * done. IsEligible lets the caller pick handlers whose priority is below a limit and which are
 * armed but not started. All state flags are guarded by one private lock, and removing the
 * resource unregisters the handler from its session.
 */
using JetBrains.Annotations;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Sessions;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Sessions
{
    public class SessionCleanupHandler :
        Resources.Resource,
        ISessionCleanupHandler
    {
        [NotNull] readonly Session session;
        /// <summary>
        /// isFinished, needsCleanup and cleanupInProgress together form the handler's state and are
        /// read and written only under sync.
        /// </summary>
        bool isFinished;
        bool needsCleanup;
        bool cleanupInProgress;
        readonly int priority;
        readonly string name;

        /// <summary>
        /// One counter shared by all instances feeds GetId, so each handler gets its own resource
        /// id.
        /// </summary>
        static readonly IdIntValue IdValue = new IdIntValue();

        readonly object sync = new object();

        /// <inheritdoc />
        public SessionCleanupHandler(
            [NotNull] Session session,
            [NotNull] string name,
            int priority) : base(GetId())
        {
            this.session = session;
            this.name = name;
            this.priority = priority;
            // A handler created while its session is not ending starts out finished, and one
            // created during ending starts out unfinished.
            this.isFinished = session.IsEnding == false;
        }

        private static string GetId()
        {
            var nextId = IdValue.Next;
            // If IdValue.Next yields 7, the id becomes "SessionCleanupHandler_7".
            return $"{nameof(SessionCleanupHandler)}_{nextId}";
        }

        /// <inheritdoc />
        public int Priority => priority;

        /// <inheritdoc />
        public string Name => name;

        /// <inheritdoc />
        public bool IsFinished
        {
            get
            {
                lock (sync)
                {
                    return isFinished;
                }
            }
            internal set
            {
                lock (sync)
                {
                    isFinished = value;
                }
            }
        }

        /// <inheritdoc />
        public bool IsCleanupNeeded
        {
            get
            {
                lock (sync)
                {
                    return needsCleanup;
                }
            }
        }

        /// <summary>
        /// Reports the in-progress flag, which TryStartCleanup sets and only ScheduleCleanup
        /// clears; Finish leaves it set.
        /// </summary>
        internal bool IsCleanupScheduled()
        {
            lock (sync)
            {
                return cleanupInProgress;
            }
        }

        /// <inheritdoc />
        public ISession Session => session;

        /// <inheritdoc />
        public event SessionCleanupHandlerNeedsCleanupEventHandler NeedsCleanup;

        /// <inheritdoc />
        public event SessionCleanupHandlerFinishedEventHandler Finished;

        /// <inheritdoc />
        public void Finish()
        {
            lock (sync)
            {
                // Finish does nothing unless a cleanup is pending, so repeated calls raise
                // Finished at most once per ScheduleCleanup.
                if (needsCleanup == false)
                {
                    return;
                }

                needsCleanup = false;
                isFinished = true;
            }
            // The event is raised after leaving the lock, so subscribers run without holding sync;
            // the local copy guards against a concurrent unsubscribe.
            var handler = Finished;
            handler?.Invoke(this);
        }

        /// <inheritdoc />
        protected override Task OnRemoveResource()
        {
            // Unregisters from the owning session before the base removal runs.
            session.RemoveCleanupHandler(this);
            return base.OnRemoveResource();
        }

        internal void ScheduleCleanup()
        {
            lock (sync)
            {
                // Rearms the handler by discarding any earlier finish or started cleanup, so the
                // next TryStartCleanup can fire again.
                isFinished = false;
                cleanupInProgress = false;
                needsCleanup = true;
            }
        }

        internal void TryStartCleanup()
        {
            lock (sync)
            {
                if (isFinished
                    || needsCleanup == false
                    || cleanupInProgress)
                {
                    return;
                }
                // The flag is set inside the lock, so two concurrent callers cannot both start the
                // same cleanup.
                cleanupInProgress = true;
            }
            // NeedsCleanup is raised on a thread pool thread, so TryStartCleanup returns before
            // subscribers run.
            Task.Run(OnNeedsCleanup);
        }

        internal bool IsEligible(int priorityLimit)
        {
            // The comparison is strict: priority 5 with limit 5 is rejected, while with limit 6 it
            // passes on to the state check.
            if (priority >= priorityLimit) return false;
            lock (sync)
            {
                // This is the same condition TryStartCleanup uses, so a handler is eligible
                // exactly when a start would fire.
                if (isFinished || needsCleanup == false || cleanupInProgress)
                {
                    return false;
                }
                return true;
            }
        }

        void OnNeedsCleanup()
        {
            var handler = NeedsCleanup;
            handler?.Invoke(this);
        }
    }
}
