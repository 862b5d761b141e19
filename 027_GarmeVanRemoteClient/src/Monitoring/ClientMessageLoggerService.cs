/*
 * Receives client log messages over gRPC and writes them to an IMessageLogWithTime, converting the
 * level and type to local numeric forms and filling in a missing creation time.
 */
using Grpc.Core;

using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client;

using GarmeVan.Remote.Client.Grpc.LogMessages;

namespace GarmeVan.Remote.Client.Monitoring;

public class ClientMessageLoggerService : ClientMessageLogger.ClientMessageLoggerBase
{
    private readonly IMessageLogWithTime _messageLog;

    public ClientMessageLoggerService(IMessageLogWithTime messageLog)
    {
        _messageLog = messageLog;
    }

    #region ClientMessageLogger.ClientMessageLoggerBase

    public override Task<AddClientLogMessageResponse> Add
        (AddClientLogMessageRequest request, ServerCallContext context)
    {
        var logMessage = request.Message;
        // The protobuf level is reinterpreted by number, so the two enums must keep matching
        // numeric values.
        var level = (e_LogLevel)(short)logMessage.Level;
        // Messages without a Created time are stamped with the server's current UTC time.
        DateTime created = logMessage.Created == null
            ? DateTime.UtcNow
            : logMessage.Created.ToDateTime();

        _messageLog.Write(
            created,
            (short)logMessage.Type,
            level,
            logMessage.Facility,
            logMessage.Text,
            logMessage.Parameters);

        return Task.FromResult(new AddClientLogMessageResponse());
    }

    #endregion
}
