/*
 * Keeps one WebSocket connection open for the processor's lifetime, reconnects after each drop,
 * and sends and receives binary messages. StartReceivingAsync starts ProcessAsync on the thread
 * pool. Its loop connects, raises Connected and then blocks in ProcessReceiveAsync, which puts
 * fragments together into whole messages for ReceivedAsync. When a connection ends or fails,
 * GetConnectingFailedReasonAsync sorts the error into a ConnectingFailedReason, the reconnect
 * policy picks a delay, and ConnectingFailedAsync is raised before the next attempt. SendAsync
 * reads the current socket shared in the webSocket field, allows one send at a time, and on a 20
 * second timeout aborts the socket and sets the reconnect flag that the receive loop checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net.Messaging.Net50
{
    public class WebSocketClient : ProcessorWithCancellationToken, ISender<ArraySegment<byte>>, IReceiver<ArraySegment<byte>>
    {
        /// <summary>
        /// Uses UnbufferedArrayPool&lt;byte&gt;.Default as the buffer pool; all other arguments are
        /// passed on unchanged.
        /// </summary>
        public WebSocketClient(ILoggerFactory loggerFactory, Uri connectionUri, bool validateServerCertificate, IReconnectPolicy reconnectPolicy, ICredentials connectionCredentials)
            : this(loggerFactory, connectionUri, validateServerCertificate, reconnectPolicy, connectionCredentials, UnbufferedArrayPool<byte>.Default)
        {
        }

        /// <summary>
        /// Time limit for one SendAsync call, counted from the start of the semaphore wait until
        /// the send finishes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(20);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Uri webSocketUri;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReconnectPolicy reconnectPolicy;

        /// <summary>
        /// Replaced on each connection attempt and set to null after each disconnect, so readers
        /// copy it into a local before checking its state.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ClientWebSocket webSocket;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICredentials connectionCredentials;

        /// <summary>
        /// The running ProcessAsync loop; OnStopAsync awaits it so that stopping waits for the
        /// socket to be closed and disposed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Task webSocketTask;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IArrayPool<byte> bufferPool;

        /// <summary>
        /// Allows one send at a time on the socket; CloseAsync takes it without releasing it and
        /// then disposes it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SemaphoreSlim sendSemaphore = new SemaphoreSlim(1, 1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool validateServerCertificate;

        /// <summary>
        /// Set by Reconnect and by a send timeout, cleared after each successful connect, and
        /// checked by the receive loop before each ReceiveAsync.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool hasReconnectBeenRequested;

        /// <summary>
        /// Static, so it is shared by every instance; it is incremented once per ProcessAsync run,
        /// not once per loop pass.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int connectionAttempts;

        public WebSocketClient(ILoggerFactory loggerFactory, Uri connectionUri, bool validateServerCertificate, IReconnectPolicy reconnectPolicy, ICredentials connectionCredentials, IArrayPool<byte> bufferPool)
            : base(loggerFactory.Create(nameof(WebSocketClient)))
        {
            this.reconnectPolicy = reconnectPolicy;
            this.webSocketUri = connectionUri;
            this.validateServerCertificate = validateServerCertificate;
            this.connectionCredentials = connectionCredentials;
            this.bufferPool = bufferPool;
        }

        public override async Task CloseAsync()
        {
            // The base close runs first; taking the semaphore then waits for any send still in
            // progress before disposing it. Later SendAsync calls get ObjectDisposedException,
            // which they turn into OperationCanceledException. A second CloseAsync hits the
            // disposed semaphore and returns early.
            await base.CloseAsync().ConfigureAwait(false);
            try
            {
                await this.sendSemaphore.WaitAsync().ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            this.sendSemaphore.Dispose();
        }

        /// <summary>
        /// Only sets the flag; the current connection is dropped when the receive loop next checks
        /// it, which is after the next frame or error arrives.
        /// </summary>
        public void Reconnect()
        {
            this.hasReconnectBeenRequested = true;
        }

        public event Func<ConnectingFailedReason, string, Task> ConnectingFailedAsync;

        public event Action Connected;

        private bool isConnected;

        /// <summary>
        /// True from a successful ConnectAsync until the connection ends; IsActive instead checks
        /// the live socket state.
        /// </summary>
        public bool IsConnected
        {
            get { return this.isConnected; }
        }

        private void SetIsConnected(bool isConnected)
        {
            this.isConnected = isConnected;
        }

        public event Func<ArraySegment<byte>, Task> ReceivedAsync;

        public Task StartReceivingAsync()
        {
            return base.StartAsync();
        }

        public Task StopReceivingAsync()
        {
            return base.StopAsync();
        }

        protected override Task OnStartAsync()
        {
            // Runs the connect and receive loop on the thread pool with the stop token; the
            // returned task is kept for OnStopAsync.
            this.webSocketTask = Task.Run(StartTaskAsync, StopCancellationToken);
            this.Log.Info("Processor started.");
            return Task.CompletedTask;
        }

        protected override async Task OnStopAsync()
        {
            try
            {
                // If this throws, the warning is logged and webSocketTask keeps its old value.
                await this.webSocketTask;
                this.webSocketTask = null;
            }
            catch (Exception e)
            {
                this.Log.Warn("Error stopping webSocketTask.", e.Message);
            }

            this.Log.Info("Stopped.");
        }

        private Task StartTaskAsync()
        {
            return ProcessAsync(this.webSocketUri, this.StopCancellationToken);
        }

        private static bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        private async Task ProcessAsync(Uri uri, CancellationToken cancellation)
        {
            // Delay before the next attempt. It is reset to zero after a successful connect and
            // otherwise fed back into the reconnect policy, so the policy sees the previous delay.
            var delay = TimeSpan.Zero;
            var attemptNumber = Interlocked.Increment(ref connectionAttempts);

            // Each pass makes one connection, reads until it ends, then waits; only cancellation
            // of the stop token ends the loop.
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    this.Log.Info("Connecting to {0} (Attempt {1}) with user {2}", uri, attemptNumber, this.connectionCredentials?.GetCredential(uri, string.Empty)?.UserName);
                    this.webSocket = new ClientWebSocket();
                    this.webSocket.Options.Credentials = this.connectionCredentials;

                    if (!this.validateServerCertificate)
                    {
                        this.webSocket.Options.RemoteCertificateValidationCallback = AcceptAllCertifications;
                    }

                    // The 20 second connect timeout is linked to the stop token, so either one
                    // cancels ConnectAsync, and the resulting exception is classified like any
                    // other connect failure.
                    using (var connectCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellation))
                    {
                        connectCancellation.CancelAfter(20000);
                        await this.webSocket.ConnectAsync(uri, connectCancellation.Token);
                    }

                    SetIsConnected(true);
                    this.Log.Info("Connected to {0} (Attempt {1})", uri, attemptNumber);
                    this.Connected?.Invoke();

                    // A connection that succeeded starts the backoff over and cancels any earlier
                    // reconnect request.
                    delay = TimeSpan.Zero;
                    this.hasReconnectBeenRequested = false;

                    // Returns normally after a Close frame, a stop or a reconnect request; other
                    // receive errors reach the catch below.
                    await ProcessReceiveAsync(this.webSocket, cancellation);
                }
                catch (Exception ex)
                {
                    // Records whether the failure came after an established connection, before the
                    // flag is cleared.
                    var disconnect = IsConnected;
                    SetIsConnected(false);
                    this.Log.Info(ex, "WebSocket connect error: {0}", ex.InnerException?.Message ?? ex.Message);

                    // Errors from the classification, the policy or the event handlers are only
                    // logged, so the reconnect loop keeps running.
                    try
                    {
                        (ConnectingFailedReason reason, string message) = await GetConnectingFailedReasonAsync(ex, uri, cancellation);
                        // An established connection that dropped is reported as Unknown rather
                        // than ServiceUnavailable, so the policy and the event handlers treat it
                        // as a lost link rather than an unreachable service.
                        if (disconnect && reason == ConnectingFailedReason.ServiceUnavailable)
                        {
                            reason = ConnectingFailedReason.Unknown;
                        }

                        this.Log.Info("WebSocket state: (Reason:{0},Message:{1})", reason, message);

                        delay = this.reconnectPolicy.GetReconnectDelay(delay, reason);

                        if (this.ConnectingFailedAsync != null)
                        {
                            await this.ConnectingFailedAsync(reason, message);
                        }
                    }
                    catch (Exception exIn)
                    {
                        this.Log.Warn(exIn, "Error processing connecting event: {0}", exIn.Message);
                    }
                }
                finally
                {
                    // Runs for every ending, whether normal, failed or cancelled, so SendAsync and
                    // IsActive never see a disposed socket.
                    SetIsConnected(false);

                    this.webSocket.SafeDispose(this.Log);
                    this.webSocket = null;

                    this.Log.Info("Disconnected.");
                }

                // With the stop token cancelled, continue goes to the while check, which ends the
                // loop without a delay.
                if (cancellation.IsCancellationRequested)
                {
                    continue;
                }

                // Delay is still zero when a connection ended without an exception, for example
                // after a Close frame or a reconnect request, because it was reset at connect
                // time. The policy is then asked for a delay for Unknown starting from zero.
                if (delay == TimeSpan.Zero)
                {
                    delay = this.reconnectPolicy.GetReconnectDelay(TimeSpan.Zero, ConnectingFailedReason.Unknown);
                }

                this.Log.Info("Next connection attempt in {0} ...", delay);

                await SafeDelayAsync(delay, cancellation);
            }
        }

        /// <summary>
        /// Checks in this order: a WebException anywhere in the inner-exception chain, then an
        /// AuthenticationException, then a top-level WebSocketException, which triggers a plain
        /// HTTP probe to learn the server's status code. Anything else gives Unknown with the
        /// innermost available message.
        /// </summary>
        private async Task<Tuple<ConnectingFailedReason, string>> GetConnectingFailedReasonAsync(Exception exception, Uri uri, CancellationToken cancellation)
        {
            if (HasOrIsException(exception, out WebException we))
            {
                var webReason = ConnectingFailedReasonHelper.GetConnectingFailedReason(we, out string webMessage);
                return Tuple.Create(webReason, webMessage);
            }

            if (HasOrIsException(exception, out AuthenticationException ae))
            {
                return Tuple.Create(ConnectingFailedReason.NotAuthorized, ae.Message);
            }

            if (exception is WebSocketException)
            {
                try
                {
                    (HttpStatusCode statusCode, string statusMessage) = await GetHttpStatusCodeAsync(uri, cancellation);
                    return Tuple.Create(ConnectingFailedReasonHelper.GetConnectingFailedReason(statusCode), statusMessage);
                }
                catch (Exception ex)
                {
                    if (HasOrIsException(ex, out SocketException se))
                    {
                        var socketReason = ConnectingFailedReasonHelper.GetConnectingFailedReason(se, out string socketMessage);
                        this.Log.Info(ex, "Status request failed with socket error {0} (Reason:{1},Message:{2})", se.SocketErrorCode, socketReason, socketMessage);
                        return Tuple.Create(socketReason, socketMessage);
                    }

                    this.Log.Info(ex, "Status request failed: {0}", (ex.InnerException ?? ex).Message);
                    return Tuple.Create(ConnectingFailedReason.Unknown, exception.Message);
                }
            }

            return Tuple.Create(ConnectingFailedReason.Unknown, (exception.InnerException ?? exception).Message);
        }

        /// <summary>
        /// Follows InnerException links only. For example, a WebSocketException wrapping an
        /// IOException wrapping a SocketException matches T = SocketException on the third step.
        /// </summary>
        private static bool HasOrIsException<T>(Exception ex, [NotNullWhen(true)] out T exception) where T : Exception
        {
            while (ex != null)
            {
                if (ex is T exceptionValue)
                {
                    exception = exceptionValue;
                    return true;
                }

                ex = ex.InnerException;
            }

            exception = null;
            return false;
        }

        /// <summary>
        /// Sends a GET with the upgrade headers, the same credentials and the same certificate
        /// setting as the socket, to read the HTTP status that rejected the WebSocket handshake.
        /// </summary>
        private async Task<Tuple<HttpStatusCode, string>> GetHttpStatusCodeAsync(Uri uri, CancellationToken cancellation)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.TryAddWithoutValidation("Connection", "Upgrade");
            request.Headers.TryAddWithoutValidation("Upgrade", "websocket");
            // A pooled lifetime of zero keeps the probe connection from being reused. Proxy and
            // cookies are turned off.
            var clientHandler = new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.Zero,
                UseCookies = false,
                Credentials = this.connectionCredentials,
                UseProxy = false,
                SslOptions =
                {
                    RemoteCertificateValidationCallback = this.validateServerCertificate ? null : new RemoteCertificateValidationCallback(AcceptAllCertifications)
                }
            };
            using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
            // The probe has its own 10 second limit, linked to the stop token.
            cancellationTokenSource.CancelAfter(10000);
            using var messageInvoker = new HttpMessageInvoker(clientHandler);
            using var httpResponse = await messageInvoker.SendAsync(request, cancellationTokenSource.Token).ConfigureAwait(false);

            // A success status gives no failure reason, so it is thrown and the caller's catch
            // handles it as an unknown failure.
            if (httpResponse.IsSuccessStatusCode)
            {
                throw new Exception("Unexpected success response.");
            }

            return Tuple.Create(httpResponse.StatusCode, httpResponse.ReasonPhrase ?? string.Empty);
        }

        /// <summary>
        /// Each fragment goes into a rented 4096 byte buffer. When EndOfMessage arrives, the
        /// fragments are copied into one rented array of the total length and passed to
        /// ReceivedAsync. Every rented buffer is returned to the pool, including on exceptions.
        /// </summary>
        private async Task ProcessReceiveAsync(ClientWebSocket webSocket, CancellationToken cancellation)
        {
            Requires.NotNull(webSocket, nameof(webSocket));
            this.Log.Trace("Starting to read data...");
            var memoryQueue = new List<ArraySegment<byte>>(20);
            try
            {
                var entireLength = 0;
                // CloseSent is included so that reading goes on until the server's Close frame
                // arrives after a local close.
                while (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseSent)
                {
                    if (this.hasReconnectBeenRequested)
                    {
                        throw new OperationCanceledException("reconnect requested");
                    }

                    // Rented from the pool and added to the queue before receiving, so the finally
                    // block returns it even if ReceiveAsync throws.
                    var buffer = new ArraySegment<byte>(this.bufferPool.Rent(4096));
                    memoryQueue.Add(buffer);
                    var result = await webSocket.ReceiveAsync(buffer, cancellation).ConfigureAwait(false);
                    entireLength += result.Count;

                    // Trims the last fragment to the bytes actually received, so the copy below
                    // takes only real data. For example, reads of 4096, 4096 and 1808 bytes give
                    // entireLength 10000.
                    if (result.Count != buffer.Count)
                    {
                        memoryQueue[^1] = new ArraySegment<byte>(buffer.Array, 0, result.Count);
                    }

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        this.Log.Info("Closing...");
                        break;
                    }

                    if (!result.EndOfMessage)
                    {
                        continue;
                    }

                    // The pool may return a longer array, so the segment is limited to
                    // entireLength.
                    var entireData = this.bufferPool.Rent(entireLength);
                    var entireArray = new ArraySegment<byte>(entireData, 0, entireLength);
                    memoryQueue.Copy(entireArray);
                    // The fragment buffers go back to the pool at once. The whole-message array is
                    // then queued so that the finally block returns it if a handler throws.
                    this.SafeDispose(memoryQueue);
                    memoryQueue.Add(entireArray);
                    this.Log.Trace("Received {0} bytes.", entireLength);

                    // The array goes back to the pool as soon as the handlers finish, so handlers
                    // must copy any bytes they need to keep.
                    await this.ReceivedAsync.SafeWhenInvokeAll(entireArray);

                    this.SafeDispose(memoryQueue);
                    memoryQueue.Capacity = 20;
                    entireLength = 0;
                    entireArray = new ArraySegment<byte>();
                }
            }
            catch (Exception e)
            {
                // A stop or a reconnect request ends in a close handshake and a normal return; any
                // other error is rethrown for ProcessAsync to classify.
                if (e is TaskCanceledException || e is OperationCanceledException)
                {
                    try
                    {
                        // CancellationToken.None keeps the close handshake from being cut short by
                        // the token that is already cancelled.
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "I do with no reason.", CancellationToken.None).ConfigureAwait(false);
                        this.Log.Info("WebSocket closed.");
                    }
                    catch (Exception ie)
                    {
                        this.Log.Info(ie, "Error on closing websocket: {0}", ie.Message);
                    }
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                this.SafeDispose(memoryQueue);
            }

            this.Log.Info("Stopped reading.");
        }

        /// <summary>
        /// Returns each segment's whole underlying array to the pool and empties the list so it can
        /// be reused.
        /// </summary>
        private void SafeDispose(List<ArraySegment<byte>> segments)
        {
            foreach (var segment in segments)
            {
                this.bufferPool.Return(segment.Array, false);
            }

            segments.Clear();
        }

        public bool IsActive
        {
            get
            {
                var webSocket = this.webSocket;
                return webSocket != null && webSocket.State == WebSocketState.Open;
            }
        }

        /// <summary>
        /// Sends the messages in order, one after another; the first failure stops the rest.
        /// </summary>
        async Task ISender<ArraySegment<byte>>.SendAsync(IEnumerable<ArraySegment<byte>> messages)
        {
            Requires.NotNull(messages, nameof(messages));
            foreach (var message in messages)
            {
                await SendAsync(message).ConfigureAwait(false);
            }
        }

        public async Task SendAsync(ArraySegment<byte> message)
        {
            Assumes.False(message.Count == 0);
            Assumes.False(StopCancellationToken.IsCancellationRequested);
            // Local copy, because the receive loop can replace or null the field at any time.
            var webSocket = this.webSocket;
            if (webSocket == null || webSocket.State != WebSocketState.Open)
            {
                throw new NotConnectedException("The WebSocket is not connected.");
            }

            this.Log.Trace("Preparing to send {0} bytes...", message.Count);

            // The timer runs for the whole call, including the semaphore wait. Disposing it at the
            // end of the method stops the callback from firing after a send has finished.
            using var sendTimeoutToken = new CancellationTokenSource((int)SendTimeout.TotalMilliseconds);
            // On timeout, the socket is aborted, which makes the pending send fail, and the
            // reconnect flag is set so that the receive loop drops this connection.
            void TimeoutCancel()
            {
            Reconnect();
            try
            {
                webSocket.Abort();
            }
            catch (Exception ex)
            {
                this.Log.Info(ex, "Error aborting WebSocket");
            }
            this.Log.Info("WebSocket Reconnect triggered.");
        }

        sendTimeoutToken.Token.Register(TimeoutCancel);
        // The wait and the send are both cancelled by either the timeout or a stop of the
        // processor.
        using var linkedSendTokenSource = CancellationTokenSource.CreateLinkedTokenSource(sendTimeoutToken.Token, StopCancellationToken);
        try
        {
            await sendSemaphore.WaitAsync(linkedSendTokenSource.Token).ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            throw new OperationCanceledException("Client is closed", linkedSendTokenSource.Token);
        }
        try
        {
            this.Log.Trace("Sending {0} bytes...", message.Count);
            await webSocket.SendAsync(message, WebSocketMessageType.Binary, true, linkedSendTokenSource.Token).ConfigureAwait(false);
            this.Log.Trace("Sent {0} bytes.", message.Count);
        }
        catch (Exception ex)
        {
            // Tells a timeout apart from other send failures only for the log level; the exception
            // is always rethrown.
            if (sendTimeoutToken.IsCancellationRequested)
            {
                this.Log.Info(ex, "WebSocket send timeout after {0} bytes: {1}", message.Count, ex.Message);
            }
            else
            {
                this.Log.Debug(ex, "WebSocket send error after {0} bytes: {1}", message.Count, ex.Message);
            }
            throw;
        }
        finally
        {
            // Released only after the semaphore was taken, because a failed WaitAsync leaves the
            // method before this try block.
            this.sendSemaphore.Release();
        }
    }
    }
}
