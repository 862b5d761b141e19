/*
 * Declares an RPC-exposed cancellation source whose token can be read; an internal variant adds
 * Cancel. Every RPC attribute here uses DontCache. It also declares a result-or-error callback
 * delegate.
 */
using JsonRPC.Reflection;
using System;
using System.Threading;

namespace JsonRPC
{
    public delegate void TaskReturnEventHandler<TResult>(TResult result, Exception error);

    [RPC(cache: CacheType.DontCache)]
    public interface IRPCCancellationTokenSource : IRPCLifeTimeAwareInstance
    {
        CancellationToken Token { get; }
    }

    [RPC(cache: CacheType.DontCache)]
    internal interface IImplicitRPCCancellationTokenSource : IRPCCancellationTokenSource
    {
        [RPC(cache: CacheType.DontCache)]
        void Cancel();
    }
}
