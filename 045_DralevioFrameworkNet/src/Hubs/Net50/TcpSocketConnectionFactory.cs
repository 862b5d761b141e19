/*
 * Builds a hub connection for each accepted socket, giving it the shared byte array pool and the
 * task scheduler used for receiving. It also passes a concurrency level that is computed
 * separately for each connection from its security context. The level defaults to 1 for every
 * context unless a getter is supplied.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Hubs.Net50;

public class TcpSocketConnectionFactory : IHubConnectionFactory<Socket, IHubConnection>
{
    private readonly Func<ISecurityContext, int> incommingPacketsProcessingConcurrency;
    private readonly IArrayPool<byte> arrayPool;
    private readonly TaskScheduler receivingScheduler;

    public TcpSocketConnectionFactory(TaskScheduler receivingScheduler, IArrayPool<byte> arrayPool)
    {
        this.receivingScheduler = receivingScheduler;
        this.arrayPool = arrayPool;
        // This default returns 1 whatever the context is, so every connection gets the same
        // concurrency.
        incommingPacketsProcessingConcurrency = _ => 1;
    }

    public TcpSocketConnectionFactory(TaskScheduler receivingScheduler, IArrayPool<byte> arrayPool, Func<ISecurityContext, int> incommingPacketsProcessingConcurrencyGetter)
        : this(receivingScheduler, arrayPool)
    {
        // Replaces the default set by the chained constructor. The getter is called once per
        // Create call with that connection's context, so the level can differ from one connection
        // to the next.
        incommingPacketsProcessingConcurrency = incommingPacketsProcessingConcurrencyGetter;
    }

    public IHubConnection Create(Socket socket, ISecurityContext context) =>
        new TcpSocketConnection.Builder(socket)
            .ArrayPool(arrayPool)
            .Scheduler(receivingScheduler)
            .Concurrency(incommingPacketsProcessingConcurrency(context))
            .Build();
}
