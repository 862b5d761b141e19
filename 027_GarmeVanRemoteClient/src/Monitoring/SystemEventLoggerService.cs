/*
 * Takes session events from gRPC callers and sends each one with its source name to
 * ISessionInformation.
 */
using Grpc.Core;

using Dralevio.Longinus.Client;

namespace GarmeVan.Remote.Client.Monitoring;

public class SystemEventLoggerService : Grpc.SessionEvents.SessionEventLogger.SessionEventLoggerBase
{
    private readonly ISessionInformation _eventLog;

    public SystemEventLoggerService
    (
        ISessionInformation eventLog)
    {
        _eventLog = eventLog;
    }

    #region SessionEvents.SessionEventLoggerBase

    public override Task<Grpc.SessionEvents.AddSessionEventResponse> Add
        (Grpc.SessionEvents.AddSessionEventRequest request, ServerCallContext context)
    {
        string source = request.Source;
        // The number is cast straight to the enum without a range check, so an undefined value is
        // passed on unchanged.
        var @event = (Dralevio.Longinus.Common.e_SystemActivityEvent)request.Event;
        _eventLog.SendSessionInformation(source, @event);
        return Task.FromResult(new Grpc.SessionEvents.AddSessionEventResponse());
    }

    #endregion
}
