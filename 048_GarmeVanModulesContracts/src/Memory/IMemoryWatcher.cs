using System;
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Memory
{
    /// <summary>Watches memory, page file and handle use against their allowed maxima.</summary>
    [RPC("garmeVan.memoryWatcher")]
    public interface IMemoryWatcher : IDisposable
    {
        [RPC]
        float MaxAllowedPageFileUsageInPercent { get; set; }

        [RPC]
        float MaxAllowedMemoryUsageInPercent { get; set; }

        [RPC]
        float MaxAllowedGarmeVanMemoryUsageInPercent { get; set; }

        [RPC]
        bool AutoPrintValues { get; set; }

        [RPC]
        int CheckIntervalInSeconds { get; set; }

        [RPC]
        bool Enabled { get; set; }

        [RPC(CacheType = CacheType.Never)]
        Task<MemoryWatcherValues> GetValuesAsync();

        [RPC(CacheType = CacheType.Never)]
        MemoryWatcherValues Values { get; }

        [RPC]
        void PrintCurrentValues();
    }
}
