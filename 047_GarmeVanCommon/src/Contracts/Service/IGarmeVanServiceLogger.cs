/*
 * Service-side logger contract: ILogger plus a minimum level for the application log and pruning
 * of archived files by age in days. ILogGenerator is listed again, but it is the same interface
 * ILogger extends, so LogGenerated stays one event.
 */
using GarmeVan.Common.Contracts.Logger;
using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.log")]
    public interface IGarmeVanServiceLogger : Logger.ILogger, ILogGenerator
    {
        [RPC]
        LogLevel MinLogLevelForGarmeVanLog { get; set; }

        [RPC]
        void DeleteArchivedFilesOlderThan(int deleteLogFilesOlderThanDays);
    }
}
