/*
 * Forwards every entry raised by the service logger to remote services. Each entry is queued in a
 * LogUploadQueue, whose Replicate callback, ReplicateStoredLogEntryAsync, first turns
 * main-facility entries into activity-tracking notifications and then writes the entry to the
 * remote message log. Per-entry flags record which of the two steps still has to be done, and each
 * flag is cleared once its step succeeds. Failures are raised through ExceptionOccurred. An
 * HttpRequestException leaves the flag set, while any other exception clears it. The constructor
 * starts the queue, and Dispose undoes the logger subscription before disposing the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;

using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Service;
using GarmeVan.SiteRemote;

internal sealed class RemoteActivityReporter : IDisposable
{
    #region Private Fields

    /// <summary>
    /// Owned by this instance and filled only from Logger_LogGenerated; its worker hands each
    /// stored entry back to ReplicateStoredLogEntryAsync.
    /// </summary>
    private readonly LogUploadQueue _distributor = new LogUploadQueue();
    private readonly IAppTrackerService _appTrackerService;
    private readonly IMessageLogService _messageLogService;
    private readonly UserSessionManager _userSessionManager;
    private readonly IGarmeVanServiceLogger _logger;

    #endregion Private Fields

    #region Public Constructors

    public RemoteActivityReporter(
        IGarmeVanServiceLogger logger,
        IAppTrackerService appTrackerService,
        IMessageLogService messageLogService,
        UserSessionManager userSessionManager)
    {
        _appTrackerService = appTrackerService;
        _messageLogService = messageLogService;
        _userSessionManager = userSessionManager;

        // The handler is attached before Start, and the logger subscription comes last, so entries
        // can only reach the queue once it is running with a target.
        _distributor.Replicate += ReplicateStoredLogEntryAsync;
        _distributor.Start();

        _logger = logger;
        _logger.LogGenerated += Logger_LogGenerated;
    }

    #endregion Public Constructors

    #region Public Events

    public event ErrorHandler ExceptionOccurred;

    #endregion Public Events

    #region Public Methods

    public void Dispose()
    {
        // Unsubscribing first stops new entries from being added to the queue while it is being
        // disposed.
        _logger.LogGenerated -= Logger_LogGenerated;

        // dispose distributor (asynchronous worker thread)
        _distributor.Dispose();
    }

    #endregion Public Methods

    #region Private Methods

    private string GetActiveSessionUserInfo()
    {
        SessionInfo session = _userSessionManager.GetActiveUserSessionInfo();

        // Falls back to the identity of the current process when there is no active session or it
        // carries no user info.
        return session?.UserInfo?.ToString() ?? WindowsIdentity.GetCurrent().Name;
    }

    private async Task ReplicateStoredLogEntryAsync(LogUploadQueue.QueuedLogEntry storedLogEntry)
    {
        // Events are sent before the message log. If the events step throws an
        // HttpRequestException, the method returns and skips the log step, leaving both flags set.
        // If it throws, say, an InvalidOperationException, MustSendEvents is cleared and the log
        // step still runs.
        if (storedLogEntry.MustSendEvents)
        {
            try
            {
                await SendLogEventAsync(storedLogEntry.LogEntry);
                storedLogEntry.MustSendEvents = false;
            }
            catch (Exception ex)
            {
                ExceptionOccurred?.Invoke(ex);

                // the request was not sent to the server, retry later
                if (!(ex is HttpRequestException))
                {
                    storedLogEntry.MustSendEvents = false;
                }
                else
                {
                    return;
                }
            }
        }

        // Reached with MustSendLog still set only after the events step succeeded, failed with a
        // non-HTTP error, or was already done.
        if (storedLogEntry.MustSendLog)
        {
            try
            {
                await SendToMessageLogAsync(storedLogEntry.LogEntry);
                storedLogEntry.MustSendLog = false;
            }
            catch (Exception ex)
            {
                ExceptionOccurred?.Invoke(ex);

                // the request was not sent to the server, retry later
                if (!(ex is HttpRequestException))
                {
                    // An HttpRequestException leaves MustSendLog set; there is nothing after this
                    // block, so no early return is needed.
                    storedLogEntry.MustSendLog = false;
                }
            }
        }
    }

    private async Task SendLogEventAsync(LogEntry logEntry)
    {
        // forward the log entries as activity tracking events (needed by monitor page)
        if (logEntry.Facility == LogFacilities.GarmeVanMain)
        {
            switch (logEntry.Type)
            {
                // A start is reported as three calls in order: started, an idle-started event for
                // the session user, then idle with a value of 0.
                case LogType.LogEntryStarted:
                    await _appTrackerService.NotifyStartedAsync(LogFacilities.GarmeVanMain);
                    await _appTrackerService.NotifyEventAsync(
                        GetActiveSessionUserInfo(),
                        ActivityEvent.IdleStarted);
                    await _appTrackerService.NotifyIdleAsync(LogFacilities.GarmeVanMain, 0);
                    break;

                case LogType.LogEntryClosed:
                    await _appTrackerService.NotifyClosedAsync(LogFacilities.GarmeVanMain);
                    break;

                case LogType.ApplicationCrashed:
                    await _appTrackerService.NotifyCrashedAsync(LogFacilities.GarmeVanMain, logEntry.TimeUTC);
                    break;

                case LogType.UserActivityDetected:
                    await _appTrackerService.NotifyEventAsync(
                        GetActiveSessionUserInfo(),
                        ActivityEvent.IdleEnded);

                    await _appTrackerService.NotifyIdleResumedAsync(LogFacilities.GarmeVanMain);

                    break;

                case LogType.ApplicationIdle:

                    await _appTrackerService.NotifyEventAsync(
                        GetActiveSessionUserInfo(),
                        ActivityEvent.IdleStarted);

                    // The idle notification is sent only when the parameter is present and parses
                    // as an int, for example "1" gives NotifyIdleAsync(..., 1); otherwise only the
                    // idle-started event goes out.
                    if (logEntry.Parameters.ContainsKey(LogParameters.SuppressScreensaver) &&
                        int.TryParse(logEntry.Parameters[LogParameters.SuppressScreensaver], out int suppressScreensaver))
                    {
                        await _appTrackerService.NotifyIdleAsync(LogFacilities.GarmeVanMain, suppressScreensaver);
                    }

                    break;

                // From here on the first argument is the facility name rather than the session
                // user info.
                case LogType.RequestUserRights:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.RightsAvailable);
                    break;

                case LogType.RequestUserRightsRejected:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.RightsBlocked);
                    break;

                case LogType.SelectionPhaseFinishedWithServer:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.NoSupport);
                    break;

                case LogType.SelectionPhaseFinishedWithDesktop:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.LocalActive);
                    break;

                case LogType.SelectionPhaseFinishedWithoutUserRight:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.NoUserSelected);
                    break;

                case LogType.PasswordsNotMatching:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.PasswordsMismatch);
                    break;

                case LogType.CloseApplication:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.ApplicationClosing);
                    break;

                case LogType.RestartApplication:
                    await _appTrackerService.NotifyEventAsync(
                        LogFacilities.GarmeVanMain,
                        ActivityEvent.ApplicationRestarting);
                    break;
            }
        }
    }

    /// <summary>
    /// Runs on whatever thread raises the logger event and only enqueues, so no network call
    /// happens inside the logger.
    /// </summary>
    private void Logger_LogGenerated(LogEntry logEntry) => _distributor.Add(logEntry);

    private Task SendToMessageLogAsync(LogEntry logEntry)
    {
        // For prohibited facilities a completed task is returned, so the caller clears MustSendLog
        // as if the entry had been written.
        if (!LogFacilities.FacilitiesProhibitedFromSiteRemoteTransfer.Contains(logEntry.Facility))
        {
            // remove internal parameters from log parameters
            IDictionary<string, string> parameters =
                LogParameters.ClearInternalParameters(logEntry.Parameters);

            // Type and level are passed by their numeric value through short, so the local
            // LogLevel maps onto the SiteRemote LogLevel by number alone.
            return _messageLogService.WriteAsync(
                logEntry.TimeUTC,
                (short)logEntry.Type,
                (GarmeVan.SiteRemote.LogLevel)(short)logEntry.Level,
                logEntry.Facility,
                logEntry.Text,
                parameters);
        }

        return Task.CompletedTask;
    }

    #endregion Private Methods
}
