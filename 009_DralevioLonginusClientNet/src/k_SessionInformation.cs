namespace Dralevio.Longinus.Client.Net
{
    using System;
    using Dralevio.Longinus.Common;

    /// <summary>
    /// Session, system, user and application events of this machine, queued as k_SessionEventInfo into the session event
    /// storage the server connection sends from (007's SessionEventStorage); user and application events are also raised.
    /// </summary>
    public class k_SessionInformation : ISessionInformation
    {
        private readonly ClientStorageBase<k_SessionEventInfo> storage;

        public k_SessionInformation(ClientStorageBase<k_SessionEventInfo> storage)
        {
            this.storage = storage;
        }

        public event Action<(string applicationName, e_SystemActivityEvent eventKind, DateTimeOffset createdAt)> AppEvent;

        public event Action<(string userName, e_SystemActivityEvent eventKind)> UserEvent;

        public void SendSessionInformation(string sourceName, e_SystemActivityEvent activityEvent)
            => this.storage.Enqueue(new k_SessionEventInfo(sourceName, activityEvent));

        public void SendSystemEvent(string sourceName, e_SystemActivityEvent activityEvent)
            => this.storage.Enqueue(new k_SessionEventInfo(sourceName, activityEvent));

        public void SendUserEvent(string fullUserName, e_SystemActivityEvent activityEvent)
        {
            this.storage.Enqueue(new k_SessionEventInfo(fullUserName, activityEvent));
            this.UserEvent?.Invoke((fullUserName, activityEvent));
        }

        public void SendAppEvent(string applicationName, e_SystemActivityEvent activityEvent)
            => this.SendAppEvent(applicationName, activityEvent, DateTimeOffset.UtcNow);

        public void SendAppEvent(string applicationName, e_SystemActivityEvent activityEvent, DateTimeOffset createdAt)
        {
            this.storage.Enqueue(new k_SessionEventInfo(createdAt.UtcDateTime, applicationName, activityEvent));
            this.AppEvent?.Invoke((applicationName, activityEvent, createdAt));
        }

        public void SendDuplicateOfAppStarted(string applicationName)
            => this.SendAppEvent(applicationName, e_SystemActivityEvent.AppStarted);

        public void SendDuplicateOfAppClosed(string applicationName)
            => this.SendAppEvent(applicationName, e_SystemActivityEvent.AppClosed);

        /// <summary>The application has been idle for the given time: the idle event is dated back to its start.</summary>
        public void SendAppIdleEvent(string applicationName, int delayInSeconds)
            => this.SendAppEvent(applicationName, e_SystemActivityEvent.AppIdle, DateTimeOffset.UtcNow.AddSeconds(-delayInSeconds));
    }
}
