/*
 * Wraps each accepted socket in a TcpSocketConnection built with a shared byte array pool and
 * receive scheduler, plus a concurrency value computed from that connection's security context.
 * The short constructor sets this value to 1 for every context. The longer constructor first runs
 * the short one and then replaces the function with one the caller supplies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Net.Security;


namespace Dralevio.Framework.Net.Hubs {
    public class TcpSocketConnectionFactory : IHubConnectionFactory<Socket, IHubConnection> {
        #region these fields are ugly code required to decorate existing TcpConnection
        readonly Func<ISecurityContext, Int32> incommingPacketsProcessingConcurrencyGetter;
        readonly IArrayPool<Byte> arrayPool;
        readonly TaskScheduler receivingTaskScheduler;
        #endregion


        public TcpSocketConnectionFactory([NotNull] TaskScheduler receivingScheduler, [NotNull] IArrayPool<Byte> arrayPool) {
            this.receivingTaskScheduler = receivingScheduler;
            this.arrayPool = arrayPool;
            // The default ignores the security context, so every connection gets a concurrency of
            // 1.
            this.incommingPacketsProcessingConcurrencyGetter = (e) => (Int32)1;
        }

        public TcpSocketConnectionFactory(
            [NotNull] TaskScheduler receivingScheduler,
            [NotNull] IArrayPool<Byte> arrayPool,
            [NotNull] Func<ISecurityContext, Int32> incommingPacketsProcessingConcurrencyGetter
        ) : this(receivingScheduler, arrayPool) {
            // The chained constructor has already stored the default, and this assignment
            // overrides it.
            this.incommingPacketsProcessingConcurrencyGetter = incommingPacketsProcessingConcurrencyGetter;
        }


        public IHubConnection Create(Socket socket, ISecurityContext context) {
            return new TcpSocketConnection.Builder(socket)
                .ArrayPool(this.arrayPool)
                .Scheduler(this.receivingTaskScheduler)
                .Concurrency(this.incommingPacketsProcessingConcurrencyGetter.Invoke(context))
                .Build();
        }
    }
}
