/*
 * Builds hub connections over accepted WebSockets. Each connection gets the shared byte array
 * pool, the receiving task scheduler and a concurrency value worked out from the caller's security
 * context.
 */
using Microsoft;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net.Hubs
{
  public class WebSocketConnectionFactory : IHubConnectionFactory<WebSocket, IHubConnection>
  {
    /// <summary>
    /// Maps a security context to the concurrency passed to each connection; the short constructor
    /// installs one that ignores the context and returns 1.
    /// </summary>
    private readonly Func<ISecurityContext, int> concurrencyGetter;
    private readonly IArrayPool<byte> arrayPool;
    private readonly TaskScheduler receivingScheduler;

    public WebSocketConnectionFactory(TaskScheduler receivingScheduler, IArrayPool<byte> arrayPool)
    {
      this.receivingScheduler = Requires.NotNull(receivingScheduler, "receivingScheduler");
      this.arrayPool = arrayPool;
      concurrencyGetter = context => 1;
    }

    public WebSocketConnectionFactory(TaskScheduler receivingScheduler, IArrayPool<byte> arrayPool,
      Func<ISecurityContext, int> incommingPacketsProcessingConcurrencyGetter)
      : this(receivingScheduler, arrayPool)
    {
      concurrencyGetter = incommingPacketsProcessingConcurrencyGetter;
    }

    public IHubConnection Create(WebSocket connection, ISecurityContext context)
    {
      Requires.NotNull(context, "context");
      // A null getter passed to the longer constructor falls back to a concurrency of 1.
      return new WebSocketConnection.Builder(connection).ArrayPool(arrayPool)
        .Scheduler(receivingScheduler).Concurrency(concurrencyGetter != null ? concurrencyGetter.Invoke(context) : 1).Build();
    }
  }
}
