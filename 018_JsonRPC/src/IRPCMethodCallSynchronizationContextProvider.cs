/*
 * Exposes a SynchronizationContext for RPC method calls through one read-only property.
 */
using System.Threading;

namespace JsonRPC
{
    public interface IRPCMethodCallSynchronizationContextProvider
    {
        SynchronizationContext SynchronizationContext { get; }
    }
}
