/*
 * Remote result sequence with nullable Count and Remaining, batch fetches by count (synchronous or
 * Task-based) and Close; every member is marked DontCache.
 */
using System.Threading.Tasks;

namespace JsonRPC
{
    public interface IStreamableResult<TResult> : IRPCLifeTimeAwareInstance
    {
        [RPC(cache: CacheType.DontCache)]
        int? Count { get; }

        [RPC(cache: CacheType.DontCache)]
        int? Remaining { get; }

        [RPC(cache: CacheType.DontCache)]
        TResult[] Next(int count);

        [RPC(cache: CacheType.DontCache)]
        Task<TResult[]> NextAsync(int count);

        [RPC(cache: CacheType.DontCache)]
        void Close();
    }
}
