/*
 * Runs an HttpListener that upgrades WebSocket requests into hub connections and raises
 * ConnectionAcceptedAsync for each one. Starting launches a background loop that awaits one
 * request at a time and hands each to its own task, so slow authentication or handlers do not hold
 * up the next accept. The optional HTTP policy runs before the handshake and the optional
 * WebSocket policy after it, and the second one receives the first one's result. Stopping the
 * listener ends the loop, and stop returns the loop's task.
 */
using Microsoft;
using Newtonsoft.Json;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;
using System;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net.Hubs
{
  public class WebSocketServer : AsyncProcessorBase, IConnectionServer<IHubConnection>
  {
    private readonly ISecurityPolicy<HttpListenerContext> httpSecurityPolicy;
    private readonly IWebSocketSecurityPolicy wsSecurityPolicy;
    private readonly IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory;
    private readonly HttpListener listener;
    /// <summary>
    /// Counts WebSockets handed to the connection factory, updated with Interlocked because the
    /// per-request tasks run concurrently.
    /// </summary>
    private int openConnections;
    /// <summary>
    /// Loop task from the last start; stop returns it and clears it.
    /// </summary>
    private Task listeningTask;

    public WebSocketServer(IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      ISecurityPolicy<HttpListenerContext> httpSecurityPolicy, params string[] prefixes)
      : this(LoggerFactory.Default, connectionFactory, httpSecurityPolicy, prefixes)
    {
    }

    public WebSocketServer(IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      IWebSocketSecurityPolicy wsSecurityPolicy, params string[] prefixes)
      : this(LoggerFactory.Default, connectionFactory, wsSecurityPolicy, prefixes)
    {
    }

    public WebSocketServer(ILoggerFactory logFactory, IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      ISecurityPolicy<HttpListenerContext> httpSecurityPolicy, params string[] prefixes)
      : this(logFactory, connectionFactory, httpSecurityPolicy, null, AuthenticationSchemes.Basic, prefixes)
    {
    }

    public WebSocketServer(ILoggerFactory logFactory, IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      IWebSocketSecurityPolicy wsSecurityPolicy, params string[] prefixes)
      : this(logFactory, connectionFactory, null, wsSecurityPolicy, AuthenticationSchemes.Basic, prefixes)
    {
    }

    public WebSocketServer(ILoggerFactory logFactory, IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      ISecurityPolicy<HttpListenerContext> httpSecurityPolicy, AuthenticationSchemes authentication, params string[] prefixes)
      : this(logFactory, connectionFactory, httpSecurityPolicy, null, authentication, prefixes)
    {
    }

    public WebSocketServer(ILoggerFactory logFactory, IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      IWebSocketSecurityPolicy wsSecurityPolicy, AuthenticationSchemes authentication, params string[] prefixes)
      : this(logFactory, connectionFactory, null, wsSecurityPolicy, authentication, prefixes)
    {
    }

    /// <summary>
    /// Every shorter constructor ends here, supplying LoggerFactory.Default and Basic
    /// authentication where they are not given. At least one of the two policies must be non-null.
    /// </summary>
    public WebSocketServer(ILoggerFactory logFactory, IHubConnectionFactory<WebSocket, IHubConnection> connectionFactory,
      ISecurityPolicy<HttpListenerContext> httpSecurityPolicy, IWebSocketSecurityPolicy wsSecurityPolicy,
      AuthenticationSchemes authentication, params string[] prefixes) : base(logFactory.Create(nameof(WebSocketServer)))
    {
      Requires.NotNull(prefixes, "prefixes");
      Requires.NotNull(connectionFactory, "connectionFactory");
      Requires.Argument(httpSecurityPolicy != null || wsSecurityPolicy != null, "httpSecurityPolicy", "http and ws security policies both are null");
      this.httpSecurityPolicy = httpSecurityPolicy;
      this.wsSecurityPolicy = wsSecurityPolicy;
      // HttpListener applies this authentication scheme itself, before any request reaches the
      // policies.
      listener = new HttpListener
      {
        AuthenticationSchemes = authentication
      };
      this.connectionFactory = connectionFactory;
      foreach (var pref in prefixes)
      {
        listener.Prefixes.Add(pref);
      }

      Log.Info("Http server is configured with prefixes: [{0}]", string.Join(", ", prefixes));
    }

    /// <summary>
    /// Raised once per accepted WebSocket with the created connection and the security context
    /// produced by the policies.
    /// </summary>
    public event Func<ConnectionAcceptedEventArgs<IHubConnection>, Task> ConnectionAcceptedAsync;

    /// <summary>
    /// Explicit IProcessor members forward to start and stop with no cancellation token.
    /// </summary>
    Task IProcessor.StartAsync()
    {
      return StartAsync(CancellationToken.None);
    }

    Task IProcessor.StopAsync()
    {
      return StopAsync(CancellationToken.None);
    }

    protected override ValueTask DisposeAsyncCore()
    {
      // The listener is closed before the base disposal runs.
      listener.Close();
      return base.DisposeAsyncCore();
    }

    protected override Task OnStartAsync(CancellationToken cancellationToken)
    {
      // A repeated start is a no-op while the listener is running, so a second loop is not
      // launched.
      if (listener.IsListening)
      {
        return Task.CompletedTask;
      }

      listener.Start();
      // The token given to Task.Run only keeps the loop from being scheduled; the loop itself
      // watches StopCancellationToken.
      listeningTask = Task.Run(() => ListenAsync(), cancellationToken);
      return Task.CompletedTask;
    }

    protected override Task OnStopAsync(CancellationToken cancellationToken)
    {
      if (!listener.IsListening)
      {
        return Task.CompletedTask;
      }

      // Stopping the listener makes the pending GetContextAsync fail, which ends the loop; the
      // returned task completes once the loop has logged its exit.
      listener.Stop();
      var awaiter = listeningTask;
      listeningTask = null;
      return awaiter;
    }

    private async Task ListenLoopAsync(CancellationToken cancellationToken)
    {
      Log.Info("Running http server");
      try
      {
        // GetContextAsync takes no token, so a pending accept is ended by stopping the listener,
        // not by cancellation alone.
        while (listener.IsListening && !cancellationToken.IsCancellationRequested)
        {
          await AcceptClientAsync(cancellationToken).ConfigureAwait(false);
        }
      }
      catch (Exception ex)
      {
        Log.Info("Http listener fails: ({0})", ex.Message);
      }

      Log.Info("Http server has stopped");
    }

    private async Task AcceptClientAsync(CancellationToken cancellationToken)
    {
      try
      {
        Log.Debug("Awaiting http request...");
        var context = await listener.GetContextAsync().ConfigureAwait(false);
        Log.Debug("New http request is accepted");
        // Handling runs on a separate, unawaited task so the loop goes straight back to waiting.
        // Exceptions inside it are caught and logged below.
        _ = Task.Run(async () =>
        {
          HttpListenerWebSocketContext websocketContext = null;
          try
          {
            if (context.Request.IsWebSocketRequest)
            {
              ISecurityContext securityContext = null;
              // The HTTP policy sees the raw request before the handshake, so a failure here can
              // still be answered with a plain HTTP status.
              if (httpSecurityPolicy != null)
              {
                securityContext = await httpSecurityPolicy.AuthenticateAsync(context, cancellationToken).ConfigureAwait(false);
              }
              websocketContext = await context.AcceptWebSocketAsync(null);
              if (wsSecurityPolicy != null)
              {
                // The WebSocket policy receives the HTTP policy's result, or null when there is no
                // HTTP policy, and its own result replaces it.
                securityContext = await wsSecurityPolicy.AuthenticateAsync(securityContext, websocketContext, cancellationToken).ConfigureAwait(false);
              }
              await AcceptWebSocketAsync(websocketContext, securityContext).ConfigureAwait(false);
            }
            else
            {
              // Requests that are not WebSocket upgrades get 404 with the client-schema error
              // code.
              await NetUtils.RespondAsync(context, HttpStatusCode.NotFound, AppCodes.ERR_CLIENT_SCHEMA,
                Messages.Error_NotASecurityPacket).ConfigureAwait(false);
            }
          }
          catch (AuthenticationException ex)
          {
            Log.Debug(ex, "Could not proceed with client's request due to security validation error: {0}", ex.Message);
            // websocketContext is still null when authentication failed before the handshake, so
            // an HTTP response is possible. After the handshake the socket is closed instead.
            if (websocketContext == null)
            {
              await NetUtils.RespondAsync(context, ex.StatusCode, ex.Message, ex.Message).ConfigureAwait(false);
            }
            else
            {
              try
              {
                // The close handshake is bounded to 5 seconds so an unresponsive peer cannot hold
                // this task; a timeout or a failed close is only logged.
                await Microsoft.VisualStudio.Threading.TplExtensions.WithTimeout(
                  websocketContext.WebSocket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "Authentication error", cancellationToken),
                  TimeSpan.FromSeconds(5)).ConfigureAwait(false);
              }
              catch (Exception closeException)
              {
                Log.Debug(closeException, "Failed to close web socket with reason code `PolicyViolation`: {0}", closeException.Message);
              }
            }
          }
          catch (WebSocketException ex)
          {
            // A WebSocket failure is answered with 400 on the HTTP context.
            await NetUtils.RespondAsync(context, HttpStatusCode.BadRequest, null, ex.Message);
          }
          catch (Exception ex)
          {
            Log.Warn(ex, "Http listener exited with error: {0}", ex.Message);
          }
        });
      }
      catch (HttpListenerException ex)
      {
        // Error code 995 is logged as a cancelled request without the exception; other listener
        // errors are logged with it.
        if (ex.ErrorCode == 995)
        {
          Log.Debug("Client has canceled connection request");
        }
        else
        {
          Log.Debug(ex, "Http listener fails: ({0})", ex.Message);
        }
      }
      catch (Exception ex)
      {
        Log.Warn(ex, "Http listener exited with error: {0}", ex.Message);
      }
    }

    private Task OnConnectionAcceptedAsync(ConnectionAcceptedEventArgs<IHubConnection> e)
    {
      // Handlers are invoked through SafeWhenInvokeAll, and the per-request task awaits the
      // returned task.
      return AsyncEventExtensions.SafeWhenInvokeAll(ConnectionAcceptedAsync, e);
    }

    private Task AcceptWebSocketAsync(HttpListenerWebSocketContext context, ISecurityContext securityContext)
    {
      // The count is raised before the connection is built, so it also includes sockets whose
      // factory call or handlers later fail.
      Interlocked.Increment(ref openConnections);
      Log.Debug("Number of open connections is: {0}", openConnections);
      var connection = connectionFactory.Create(context.WebSocket, securityContext);
      return OnConnectionAcceptedAsync(new ConnectionAcceptedEventArgs<IHubConnection>(connection, securityContext));
    }

    private Task ListenAsync()
    {
      // Runs the loop against StopCancellationToken from the base processor.
      return ListenLoopAsync(StopCancellationToken);
    }
  }
}
