using JsonRPC;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Modules.Contracts.Logger
{
    /// <summary>The runtime's logger: the common logger, its level and the entries it keeps for the debug window.</summary>
    [RPC("garmeVan.log")]
    public interface ILogger : GarmeVan.Common.Contracts.Logger.ILogger
    {
        [RPC]
        LogLevel MinLogLevel { get; set; }

        [RPC]
        bool CacheLogMessages { get; set; }

        [RPC(CacheType = CacheType.Never)]
        LogEntry[] CachedLogEntries { get; }

        [RPC]
        void DeleteArchivedFilesOlderThan(int deleteArchivedLogFilesOlderThanDays);
    }
}
