/*
 * Accepts TCP clients on a local endpoint in a background loop. Each accepted socket is
 * authenticated through a security policy outside the loop, turned into a connection by a factory,
 * and passed with its security context to ConnectionAcceptedAsync subscribers. Starting creates
 * the background task once. Stopping stops the listener and returns that task, so callers can
 * await the loop's end. Handlers are kept in one delegate field that is updated by
 * compare-and-swap, so adding and removing them needs no lock.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net.Hubs.Net50;

public class TcpSocketServer<TConnection> : AsyncProcessorBase, IConnectionServer<TConnection>
    where TConnection : class
{
    private readonly ISecurityPolicy<Socket> securityPolicy;
    private readonly IHubConnectionFactory<Socket, TConnection> connectionFactory;
    private readonly TcpListener listener;
    /// <summary>
    /// Incremented atomically because several authentication tasks can reach ProcessNewConnection
    /// at the same time.
    /// </summary>
    private int connectionCount;
    private Task backgroundTask;
    private Func<ConnectionAcceptedEventArgs<TConnection>, Task> connectionAccepted;

    public TcpSocketServer(IHubConnectionFactory<Socket, TConnection> connectionFactory,
                           ISecurityPolicy<Socket> securityPolicy,
                           IPEndPoint localEP)
        : this(LoggerFactory.Default, connectionFactory, securityPolicy, localEP)
    {
    }

    public TcpSocketServer(ILoggerFactory logFactory,
                           IHubConnectionFactory<Socket, TConnection> connectionFactory,
                           ISecurityPolicy<Socket> securityPolicy,
                           IPEndPoint localEP)
        : base(logFactory.Create(nameof(TcpSocketServer<TConnection>)))
    {
        this.connectionFactory = connectionFactory;
        this.securityPolicy = securityPolicy;
        listener = new TcpListener(localEP);
        // DualMode must be set before the socket is bound, and binding happens in listener.Start,
        // so it is set here in the constructor.
        SetDualModeFor(listener.Server, localEP.Address);
        Log.Info($"{nameof(TcpSocketServer<TConnection>)} listening on {{0}}", localEP);
    }

    public event Func<ConnectionAcceptedEventArgs<TConnection>, Task> ConnectionAcceptedAsync
    {
        add
        {
            // Combines the handler with a snapshot of the field and publishes the result only if
            // the field still holds that snapshot. Otherwise it retries with the value another
            // thread wrote.
            var current = connectionAccepted;
            Func<ConnectionAcceptedEventArgs<TConnection>, Task> previous;
            do
            {
                previous = current;
                var combined = (Func<ConnectionAcceptedEventArgs<TConnection>, Task>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref connectionAccepted, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            // Uses the same retry loop as add. Delegate.Remove returns null once the last handler
            // is gone.
            var current = connectionAccepted;
            Func<ConnectionAcceptedEventArgs<TConnection>, Task> previous;
            do
            {
                previous = current;
                var reduced = (Func<ConnectionAcceptedEventArgs<TConnection>, Task>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref connectionAccepted, reduced, previous);
            }
            while (current != previous);
        }
    }

    Task IProcessor.StartAsync() => StartAsync(CancellationToken.None);

    Task IProcessor.StopAsync() => StopAsync(CancellationToken.None);

    protected override Task OnStartAsync(CancellationToken cancellationToken)
    {
        // A second start is ignored while a loop task exists.
        if (backgroundTask != null)
            return Task.CompletedTask;

        var dualMode = false;

        // Reading DualMode throws on an IPv4-only socket, so this value is only logged and stays
        // false on failure.
        try
        {
            dualMode = listener.Server.DualMode;
        }
        catch (Exception)
        {
        }

        listener.Server.Blocking = false;
        // A backlog of 1 limits how many pending, not yet accepted connections the OS queues.
        listener.Start(1);

        Log.Info($"{nameof(TcpSocketServer<TConnection>)}, Started. LocalEP: {{0}}, DualMode: {{1}}", listener.Server.LocalEndPoint, dualMode);
        // The loop watches the stop token. cancellationToken only keeps Task.Run from starting the
        // loop if it is already cancelled.
        backgroundTask = Task.Run(() => Loop(StopCancellationToken), cancellationToken);
        return Task.CompletedTask;
    }

    protected override Task OnStopAsync(CancellationToken cancellationToken)
    {
        if (backgroundTask == null)
            return Task.CompletedTask;

        listener.Stop();
        // The field is cleared before the old task is returned, so a later start can create a
        // fresh loop while callers await this one.
        var waitToComplete = backgroundTask;
        backgroundTask = null;
        return waitToComplete;
    }

    private async Task Loop(CancellationToken cancellationToken)
    {
        Log.Info("Started");

        try
        {
            // Each iteration waits for one client only. Authentication runs on a separate task, so
            // a slow handshake does not delay the next accept.
            while (!cancellationToken.IsCancellationRequested)
            {
                await AcceptConnection(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            Log.Info($"{nameof(TcpSocketServer<TConnection>)}, Exception: {{0}}", e.Message);
        }

        Log.Info($"{nameof(TcpSocketServer<TConnection>)}, Stopped.");
    }

    private async Task AcceptConnection(CancellationToken cancellationToken)
    {
        Socket socket = null;

        try
        {
            Log.Debug("Waiting accept client...");
            socket = await listener.AcceptSocketAsync(cancellationToken).ConfigureAwait(false);
            Log.Debug($"{nameof(TcpSocketServer<TConnection>)} Conneciton accepted.");

            // The lambda captures this copy, so setting socket to null below does not affect it.
            var accepted = socket;
            // This task is not awaited, so its failures are handled inside it. Both catch blocks
            // close the socket so that a rejected or failed client is not left open.
            _ = Task.Run(async () =>
            {
            try
            {
                var context = await securityPolicy.AuthenticateAsync(accepted, cancellationToken).ConfigureAwait(false);
                await ProcessNewConnection(accepted, context).ConfigureAwait(false);
            }
            catch (AuthenticationException e)
            {
                Log.Debug(e, $"{nameof(TcpSocketServer<TConnection>)}, AuthenticationException: {{0}}", e.Message);
                accepted.Close();
            }
            catch (Exception e)
            {
                Log.Warn(e, $"{nameof(TcpSocketServer<TConnection>)} AcceptConnection Error: {{0}}", e.Message);
                accepted.Close();
            }
            });

            socket = null;
        }
        catch (OperationCanceledException)
        {
            // Reached when the token is cancelled while waiting for a client.
            Log.Debug($"{nameof(TcpSocketServer<TConnection>)} AcceptConnection Cancelled.");
        }
        catch (Exception e)
        {
            Log.Warn(e, $"{nameof(TcpSocketServer<TConnection>)} AcceptConnection Error: {{0}}", e.Message);
        }
    }

    /// <summary>
    /// The field is read once, at call time, so a handler added afterwards does not receive this
    /// connection.
    /// </summary>
    private Task SendConnectionInfo(ConnectionAcceptedEventArgs<TConnection> eventArgs) => connectionAccepted.SafeWhenInvokeAll(eventArgs);

    private Task ProcessNewConnection(Socket acceptedSocket, ISecurityContext context)
    {
        // The count goes up before the factory runs, so it also includes connections whose
        // creation then throws.
        Interlocked.Increment(ref connectionCount);
        Log.Debug($"ConnectionCount is {{0}} now.", connectionCount);
        var newConnection = connectionFactory.Create(acceptedSocket, context);
        return SendConnectionInfo(new ConnectionAcceptedEventArgs<TConnection>(newConnection, context));
    }

    private static bool SetDualModeFor(Socket socket, IPAddress iPAddress)
    {
        // Only the IPv6 wildcard turns on dual mode. IPAddress.Any or a specific IPv6 address
        // leaves the socket single-stack and returns false.
        if (!iPAddress.Equals(IPAddress.IPv6Any))
            return false;

        socket.DualMode = true;
        return true;
    }
}
