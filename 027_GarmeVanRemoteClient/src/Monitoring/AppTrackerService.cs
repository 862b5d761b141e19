/*
 * Serves application-tracking gRPC calls by passing each request's application name to one of two
 * injected collaborators. Lifecycle, idle and free-form event notifications go to
 * ISessionInformation, while running-state stamps and registration checks go to IAppTracker. Every
 * handler runs synchronously and returns an already-completed task. The only state is the two
 * references set in the constructor, so calls need no set order.
 */
using Grpc.Core;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using GarmeVan.Remote.Client.Grpc.ApplicaionTracking;

namespace GarmeVan.Remote.Client.Monitoring;

public sealed class AppTrackerService : AppTracker.AppTrackerBase
{
    private static readonly ILogger Log = LoggerFactory.Default.Create("Monitoring.AppTrackerService");

    private readonly IAppTracker _appTracker;
    private readonly ISessionInformation _sessionInformation;

    public AppTrackerService
    (
        ISessionInformation sessionInformation,
        IAppTracker appTracker)
    {
        // Rejects null collaborators at construction, so no handler has to check them.
        Requires.NotNull(sessionInformation, nameof(sessionInformation));
        Requires.NotNull(appTracker, nameof(appTracker));

        _sessionInformation = sessionInformation;
        _appTracker = appTracker;
    }

    #region AppTracker.AppTrackerBase

    public override Task<NotifyStartedResponse> NotifyStarted
        (NotifyStartedRequest request, ServerCallContext context)
    {
        _sessionInformation.SendAppEvent(
            request.Application.Name,
            Dralevio.Longinus.Common.e_SystemActivityEvent.AppStarted);
        return Task.FromResult(new NotifyStartedResponse());
    }

    /// <summary>
    /// A close notification is reported as e_ApplicationMonitorDetached, not as a separate closed
    /// event.
    /// </summary>
    public override Task<NotifyClosedResponse> NotifyClosed
        (NotifyClosedRequest request, ServerCallContext context)
    {
        _sessionInformation.SendAppEvent(
            request.Application.Name,
            Dralevio.Longinus.Common.e_SystemActivityEvent.e_ApplicationMonitorDetached);
        return Task.FromResult(new NotifyClosedResponse());
    }

    public override Task<NotifyCrashedResponse> NotifyCrashed
        (NotifyCrashedRequest request, ServerCallContext context)
    {
        // The crash time sent by the client is passed on as a DateTimeOffset converted from the
        // protobuf Timestamp, which is UTC.
        _sessionInformation.SendAppEvent(
            request.Application.Name,
            Dralevio.Longinus.Common.e_SystemActivityEvent.AppCrashed,
            request.CrashTime.ToDateTimeOffset());
        return Task.FromResult(new NotifyCrashedResponse());
    }

    public override Task<NotifyIdleResponse> NotifyIdle
        (NotifyIdleRequest request, ServerCallContext context)
    {
        string appName = request.Application.Name;

        Log.Debug("IAppTrackerService:NotifyIdle  - enter {0}", appName);

        // Idle is reported through its own call with the delay in seconds, not through
        // SendAppEvent.
        _sessionInformation.SendAppIdleEvent(appName, request.DelayInSeconds);

        Log.Debug("IAppTrackerService:NotifyIdle  - exit {0}", appName);

        return Task.FromResult(new NotifyIdleResponse());
    }

    public override Task<NotifyIdleResumedResponse> NotifyIdleResumed
        (NotifyIdleResumedRequest request, ServerCallContext context)
    {
        string appName = request.Application.Name;

        Log.Debug("IAppTrackerService:NotifyIdleResumed  - enter {0}", appName);

        // A return from idle is reported as e_ApplicationRestarted.
        _sessionInformation.SendAppEvent(
            appName,
            Dralevio.Longinus.Common.e_SystemActivityEvent.e_ApplicationRestarted);

        Log.Debug("IAppTrackerService:NotifyIdleResumed  - exit {0}", appName);

        return Task.FromResult(new NotifyIdleResumedResponse());
    }

    public override Task<NotifyEventResponse> NotifyEvent
        (NotifyEventRequest request, ServerCallContext context)
    {
        string appName = request.Application.Name;
        // Enum.Parse needs the event text to match a member name exactly, case included, or be a
        // numeric string; any other text throws, and the call fails before anything is sent.
        var eventId = Enum.Parse<Dralevio.Longinus.Common.e_SystemActivityEvent>(request.Event);

        Log.Debug("IAppTrackerService:NotifyEvent  - enter {0} {1}", eventId, appName);

        _sessionInformation.SendSessionInformation(appName, eventId);

        Log.Debug("IAppTrackerService:NotifyEvent  - exit {0} {1}", eventId, appName);

        return Task.FromResult(new NotifyEventResponse());
    }

    public override Task<GetRunningStateStampResponse> GetRunningStateStamp
        (GetRunningStateStampRequest request, ServerCallContext context)
    {
        string appName = request.Application.Name;

        Log.Debug("IAppTrackerService:GetRunningStateStamp  - enter {0}", appName);

        var result = new GetRunningStateStampResponse();
        // The finally block writes the exit log even when the tracker throws.
        try
        {
            var stamp = _appTracker.GetRunningStateStamp(appName);
            // With no stamp the TimeStamp field stays unset, which the caller sees as an absent
            // timestamp rather than a default time.
            if (stamp.HasValue)
                result.TimeStamp = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTimeOffset(stamp.Value);
            return Task.FromResult(result);
        }
        finally
        {
            Log.Debug("IAppTrackerService:GetRunningStateStamp  - exit {0}", appName);
        }
    }

    public override Task<NotifyRunningStateResponse> NotifyRunningState
        (NotifyRunningStateRequest request, ServerCallContext context)
    {
        string appName = request.Application.Name;

        Log.Debug("IAppTrackerService:NotifyRunningState  - enter {0}", appName);

        _appTracker.NotifyRunningState(appName);

        Log.Debug("IAppTrackerService:NotifyRunningState  - exit {0}", appName);

        return Task.FromResult(new NotifyRunningStateResponse());
    }

    public override Task<RemoveRunningStateResponse> RemoveRunningState
        (RemoveRunningStateRequest request, ServerCallContext context)
    {
        _appTracker.RemoveRunningState(request.Application.Name);
        return Task.FromResult(new RemoveRunningStateResponse());
    }

    public override Task<IsRegisteredResponse> IsRegistered
        (IsRegisteredRequest request, ServerCallContext context)
    {
        string appName = request.Application.Name;
        // Scans all tracker infos and matches UniqueName ignoring case, so a request for "editor"
        // finds an entry named "Editor".
        return Task.FromResult(new IsRegisteredResponse()
        {
            Registered = _appTracker.GetAllInfos().FirstOrDefault(info => string.Equals(info.UniqueName, appName, StringComparison.OrdinalIgnoreCase)) != null
        });
    }

    #endregion
}
