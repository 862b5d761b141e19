/*
 * Combines several connection servers into one, starting them in array order and stopping them in
 * reverse. While running, it attaches its own handler to each inner server's accepted event and
 * passes every accepted connection on to the handlers attached to its own ConnectionAcceptedAsync
 * event.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net.Net50;

public class ComposedConnectionServer<TConnection> : IConnectionServer<TConnection>
    where TConnection : class
{
    private readonly IConnectionServer<TConnection>[] servers;
    private Func<ConnectionAcceptedEventArgs<TConnection>, Task> connectionAcceptedAsync;

    public ComposedConnectionServer(params IConnectionServer<TConnection>[] servers)
    {
        this.servers = servers;
    }

    Task IProcessor.StartAsync()
    {
        return StartAsync(CancellationToken.None);
    }

    Task IProcessor.StopAsync()
    {
        return StopAsync(CancellationToken.None);
    }

    /// <summary>
    /// Only the first server's state is checked, and StartAsync and StopAsync return early based on
    /// it.
    /// </summary>
    public bool IsRunning => (servers is not null) && servers.First().IsRunning;

    public event Func<ConnectionAcceptedEventArgs<TConnection>, Task> ConnectionAcceptedAsync
    {
        add
        {
            // Builds the combined delegate and swaps it in only if the field is unchanged,
            // retrying otherwise, so concurrent subscriptions are not lost.
            while (true)
            {
                var current = connectionAcceptedAsync;

                if (ReferenceEquals(Interlocked.CompareExchange(
                        ref connectionAcceptedAsync,
                        current + value,
                        current), current)) break;
            }
        }
        remove
        {
            while (true)
            {
                var current = connectionAcceptedAsync;

                if (ReferenceEquals(Interlocked.CompareExchange(
                        ref connectionAcceptedAsync,
                        current - value,
                        current), current)) break;
            }
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        if (IsRunning)
            return;

        var serversCopy = servers;
        for (var serverIndex = 0; serverIndex < serversCopy.Length; serverIndex++)
        {
            var server = serversCopy[serverIndex];
            // Subscribing before starting means connections accepted right after startup are
            // already forwarded.
            server.ConnectionAcceptedAsync += OnServerConnectionAccepted;
            await server.StartAsync(cancellationToken);
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (!IsRunning)
            return;

        // NOTE: We will remove them in reverse order
        foreach (var server in Enumerable.Reverse(servers))
        {
            // Stopping before detaching keeps connections accepted during shutdown forwarded.
            await server.StopAsync(cancellationToken);
            server.ConnectionAcceptedAsync -= OnServerConnectionAccepted;
        }
    }

    private Task OnServerConnectionAccepted(ConnectionAcceptedEventArgs<TConnection> e)
    {
        // Hands the inner server's event arguments unchanged to this server's subscribers.
        return connectionAcceptedAsync.SafeWhenInvokeAll(e);
    }
}
