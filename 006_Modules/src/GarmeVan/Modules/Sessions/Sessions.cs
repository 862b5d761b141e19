/*
 * Keeps a registry of sessions keyed by name and creates Session objects for it, seeding four
 * built-in sessions at construction. Every registry access locks the dictionary itself. Removal
 * first takes a session out of the registry and then ends it. It hands back a task that completes
 * when the session reports its end. Lookups of unknown names return null, and AllSessions returns
 * a snapshot array.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;

namespace GarmeVan.Modules.Sessions
{
    public class Sessions : ISessions
    {
        readonly ILogger logger;
        readonly IResources resources;
        [NotNull] readonly ISession defaultSession;
        [NotNull] readonly ISession userIdleSession;
        [NotNull] readonly ISession userActiveSession;
        [NotNull] readonly ISession systemSession;

        /// <summary>
        /// Also serves as the lock object for every registry access.
        /// </summary>
        readonly Dictionary<string, ISession> sessionsByName = new Dictionary<string, ISession>();

        public Sessions(ILogger logger, IResources resources)
        {
            this.logger = logger;
            this.resources = resources;
            // The built-in sessions go through CreateSession, so they are registered like any
            // other, and a later CreateSession with one of these names throws.
            systemSession = CreateSession("SystemSession");
            defaultSession = CreateSession("DefaultSession");
            userIdleSession = CreateSession("UserIdleSession");
            userActiveSession = CreateSession("UserActiveSession");
        }

        /// <inheritdoc />
        public ISession[] AllSessions
        {
            get
            {
                lock (sessionsByName)
                {
                    return sessionsByName.Values.ToArray();
                }
            }
        }

        /// <inheritdoc />
        public ISession CreateSession(string name)
        {
            lock (sessionsByName)
            {
                // Names are unique: a duplicate throws instead of replacing the existing session.
                if (sessionsByName.ContainsKey(name))
                {
                    throw new InvalidOperationException($"There is already a session with name \"{name}\"");
                }
                var session = new Session(name, logger, resources);
                sessionsByName.Add(name, session);
                return session;
            }
        }

        /// <inheritdoc />
        public Task RemoveSessionAsync(ISession session)
        {
            lock (sessionsByName)
            {
                // A session that is unknown or already removed completes at once, without End
                // being called.
                if (sessionsByName.Remove(session.Name) == false)
                {
                    return Task.CompletedTask;
                }
            }
            var completionSource = new TaskCompletionSource<bool>();
            // End is called outside the lock.
            session.End();
            void OnSessionEnded()
            {
                // TrySetResult is used because both the event and the check below may try to
                // complete the same task.
                bool ignored = completionSource.TrySetResult(true);
            }
            session.SessionEnd += OnSessionEnded;
            // If after End the session is neither ending nor active, no SessionEnd is awaited and
            // the task completes immediately.
            if (session.IsEnding == false
                && session.IsActive == false)
            {
                completionSource.TrySetResult(true);
            }
            return completionSource.Task;
        }

        /// <inheritdoc />
        public ISession GetSessionByName(string name)
        {
            lock (sessionsByName)
            {
                // On a miss, TryGetValue leaves session null, and null is returned.
                sessionsByName.TryGetValue(name, out var session);
                return session;
            }
        }

        /// <inheritdoc />
        public ISession Default => defaultSession;

        /// <inheritdoc />
        public ISession UserIdle => userIdleSession;

        /// <inheritdoc />
        public ISession UserActive => userActiveSession;

        /// <inheritdoc />
        public ISession System => systemSession;
    }
}
