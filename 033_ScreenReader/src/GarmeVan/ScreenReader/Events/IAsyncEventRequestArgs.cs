/*
 * Declares the base of the async request args: a disposable, connection-dependent RPC instance
 * exposing a cancellation token and its source, where only the source carries an RPC attribute.
 */
using JsonRPC;
using System;
using System.Threading;

namespace GarmeVan.ScreenReader.Events
{
    [RPC()]
    public interface IAsyncEventRequestArgs : IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable, IConnectionDependentResource
    {
        [RPC( UseCache = true )]
        IRPCCancellationTokenSource CancellationTokenSource { get; }

        CancellationToken CancellationToken { get; }
    }
}
