/*
 * Accepts TCP clients on one endpoint, authenticates each socket through the security policy,
 * turns it into a connection via the factory and raises ConnectionAcceptedAsync for it.
 * OnStartAsync starts the listener and launches the accept loop on a background task. The
 * serveTask field marks whether the loop is running, so a repeated start or stop does nothing.
 * Each accepted socket is handled on its own task, so a slow handshake does not block further
 * accepts. OnStopAsync stops the listener, which breaks the pending accept, and returns the loop
 * task so callers can await its end.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;


namespace Dralevio.Framework.Net.Hubs {
    public class TcpSocketServer<TConnection> : AsyncProcessorBase, IConnectionServer<TConnection> where TConnection : class {
        readonly ISecurityPolicy<Socket> securityPolicy;
        readonly IHubConnectionFactory<Socket, TConnection> connectionFactory;
        readonly TcpListener listener;
        /// <summary>
        /// Incremented once per created connection and read here only to number a debug log
        /// message.
        /// </summary>
        int activeConnectionsCount;
        Task serveTask;

        public event Func<ConnectionAcceptedEventArgs<TConnection>, Task> ConnectionAcceptedAsync;


        public TcpSocketServer([NotNull] IHubConnectionFactory<Socket, TConnection> connectionFactory, [NotNull] ISecurityPolicy<Socket> securityPolicy, [NotNull] IPEndPoint localEP)
            : this(LoggerFactory.Default, connectionFactory, securityPolicy, localEP) {
        }
        public TcpSocketServer([NotNull] ILoggerFactory logFactory, [NotNull] IHubConnectionFactory<Socket, TConnection> connectionFactory, [NotNull] ISecurityPolicy<Socket> securityPolicy, [NotNull] IPEndPoint localEP) : base(logFactory.Create(nameof(TcpSocketServer<TConnection>))) {
            this.connectionFactory = connectionFactory;
            this.securityPolicy = securityPolicy;
            this.listener = new TcpListener(localEP);
            // The bool result is discarded, and the socket option is set before Start is called.
            TcpSocketServer<TConnection>.ConfigureServerSocket(this.listener.Server, localEP.Address);
            this.Log.Info("created {0}", localEP);
        }


        #region IProcessor
        Task IProcessor.StartAsync() => this.StartAsync(CancellationToken.None);
        Task IProcessor.StopAsync() => this.StopAsync(CancellationToken.None);
        #endregion
        #region AsyncProcessorBase
        protected override Task OnStartAsync(CancellationToken cancellationToken) {
            if (this.serveTask != null) {
                return Task.CompletedTask;
            }

            // The DualMode getter throws on a socket that is not IPv6, so the value defaults to
            // false and is used only for the log line.
            Boolean dualMode = false;
            try {
                dualMode = this.listener.Server.DualMode;
            }
            catch (Exception) {
            }


            this.listener.Server.Blocking = false;
            // The backlog of 1 limits how many pending connection requests the OS queues before
            // they are accepted.
            this.listener.Start(1);
            this.Log.Info("listening for connections at {0}. dualMode {1}", this.listener.Server.LocalEndPoint, dualMode);
            // The token only stops the loop from being scheduled if it is already cancelled, and
            // the loop itself watches StopCancellationToken.
            this.serveTask = Task.Run(this.GetServeTask, cancellationToken);

            return Task.CompletedTask;
        }

        protected override Task OnStopAsync(CancellationToken cancellationToken) {
            if (this.serveTask == null) {
                return Task.CompletedTask;
            }

            // Stopping the listener closes its socket, so a waiting AcceptSocketAsync fails and
            // AcceptAsync catches and logs the exception.
            this.listener.Stop();

            var serveTask = this.serveTask;
            // Clearing the field before returning lets a later start launch a fresh loop.
            this.serveTask = null;
            return serveTask;
        }
        #endregion


        Task GetServeTask() => this.ServeAsync(this.StopCancellationToken);
        async Task ServeAsync(CancellationToken cancellationToken) {
            this.Log.Info("started serving connections");
            try {
                // The token is checked only between accepts, because AcceptSocketAsync here takes
                // no token.
                while (!cancellationToken.IsCancellationRequested) {
                    await this.AcceptAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex) {
                this.Log.Info("serving connections has been interrupted. {0}", ex.Message);
            }
            this.Log.Info("stopped serving connections");
        }
        async Task AcceptAsync(CancellationToken cancellationToken) {
            try {
                this.Log.Debug("entered while loop");
                Socket socket = await this.listener.AcceptSocketAsync().ConfigureAwait(false);
                this.Log.Debug("accepted connection request");
                // This task is not awaited, and its failures are handled inside it by closing the
                // socket.
                _ = Task.Run(async () => {
                try {
                    // The stop token is passed on, so stopping the server can also cancel
                    // handshakes that are still in progress.
                    ISecurityContext context = await this.securityPolicy.AuthenticateAsync(socket, cancellationToken).ConfigureAwait(false);
                    await this.ConnectAndNotifyASync(socket, context).ConfigureAwait(false);
                }
                catch (AuthenticationException ex) {
                    this.Log.Debug(ex, "connection to {0} has not been authenticated", socket.RemoteEndPoint);
                    // No connection has taken the socket yet, so it has to be closed here.
                    socket.Close();
                }
                catch (Exception ex) {
                    this.Log.Warn(ex, "connection has not been established. {0}", ex.Message);
                    // This also catches exceptions from the factory and from notification, and it
                    // closes the socket in those cases too.
                    socket.Close();
                }
                });
            }
            catch (ObjectDisposedException) {
                this.Log.Debug("listener has been stopped while waiting for connection");
            }
            catch (OperationCanceledException) {
                this.Log.Debug("listener has been stopped while waiting for connection");
            }
            catch (Exception ex) {
                this.Log.Warn(ex, "listener has been stopped while waiting for connection. {0}", ex.Message);
            }
        }
        Task ConnectAndNotifyASync(Socket socket, ISecurityContext authenticationResult) {
            // Interlocked is used because many accept tasks can reach this point at the same time.
            Interlocked.Increment(ref this.activeConnectionsCount);
            this.Log.Debug("creating TcpConnection #{0}", this.activeConnectionsCount);
            TConnection connection = this.connectionFactory.Create(socket, authenticationResult);

            return this.NotifyAsync(new ConnectionAcceptedEventArgs<TConnection>(connection, authenticationResult));
        }
        Task NotifyAsync(ConnectionAcceptedEventArgs<TConnection> e) {
            return this.ConnectionAcceptedAsync.SafeWhenInvokeAll(e);
        }

        static Boolean ConfigureServerSocket(Socket socket, IPAddress address) {
            if (address.Equals(IPAddress.IPv6Any)) {
                socket.DualMode = true;
                return true;
            }

            return false;
        }
    }
}
