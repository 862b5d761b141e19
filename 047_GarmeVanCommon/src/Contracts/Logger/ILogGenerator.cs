/*
 * Declares the single RPC event through which produced log entries are published to subscribers.
 */
using JsonRPC;

namespace GarmeVan.Common.Contracts.Logger
{
    public delegate void LogGeneratedEventHandler(LogEntry logEntry);

    public interface ILogGenerator
    {
        [RPC]
        event LogGeneratedEventHandler LogGenerated;
    }
}
