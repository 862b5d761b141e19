/*
 * Wraps a WebSocket as a hub connection that sends and receives whole messages. A background
 * receive loop gathers each message's frames into pooled 4096-byte segments, copies them into one
 * pooled buffer and passes it to subscribers through an executor. Sends wait on a one-slot
 * semaphore and are allowed only while a send token source is live. Start and Stop methods create
 * and cancel the token sources, so StartSendingAsync must run before any send. Closing stops
 * receiving and sending, runs the close handshake, then disposes the socket, the semaphore and any
 * executor the connection owns; the nested Builder picks the pool, scheduler and executor.
 */
using System.Collections.Generic;
using System.Net.WebSockets;
using Microsoft;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Threading;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net.Hubs
{
    /// <summary>
    /// Receive and send state is tracked only through the two token sources and the receive task,
    /// so the Start and Stop methods are the only switches for each direction.
    /// </summary>
    public class WebSocketConnection : IHubConnection, ICloseStateController, IDisposableAsync
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ILogger LoggerDefault = LoggerFactory.Default.Create<WebSocketConnection>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IExecutor _defaultExecutor = new SynchronizedExecutor();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SemaphoreSlim _sendLocker = new SemaphoreSlim(1, 1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IExecutor _executor;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TaskScheduler _scheduler;

        /// <summary>
        /// Each receive call gets its own rented segment of this size, so a 10000-byte message
        /// takes at least three segments before it is joined.
        /// </summary>
        protected const int BufferSegmentSize = 4096;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Task? receivingTask;

        protected CancellationTokenSource? sendTokenSource;

        protected CancellationTokenSource? receivingTokenSource;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IArrayPool<byte> _bufferPool;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WebSocket _webSocket;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ILogger _log;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed = false;
        #endregion
        internal WebSocketConnection(WebSocket webSocket, IArrayPool<byte> bufferPool, TaskScheduler? scheduler, IExecutor? executor)
        {
            Requires.NotNull(webSocket, $@"{nameof(webSocket)} constructor parameter");
            Requires.NotNull(bufferPool, $@"{nameof(bufferPool)} constructor parameter");
            // The executor parameter is nullable in its type but still rejected when null; the
            // Builder always supplies one.
            Requires.NotNull(executor, $@"{nameof(executor)} constructor parameter");

            _webSocket = webSocket;
            // A null scheduler falls back to the default thread-pool scheduler, which the receive
            // loop and the executor both use.
            _scheduler = scheduler ?? TaskScheduler.Default;
            _bufferPool = bufferPool;
            _executor = executor;
            _log = LoggerDefault;
        }
        #region Properties
        public WebSocket WebSocket => _webSocket;

        public event Func<Exception?, Task>? ErrorAsync;

        public ILogger Log { get => _log; set => _log = value; }

        #endregion
        public event Func<BinaryMessageReceivedEventArgs, Task>? BinaryMessageReceivedAsync;

        /// <summary>
        /// Shared shutdown step, called from StopReceivingAsync and from every exit path of the
        /// receive loop. The atomic exchange hands the receive source to one caller only, so it is
        /// cancelled and disposed once even when both paths overlap. Cancelling the send source as
        /// well means any end of receiving also blocks sending until StartSendingAsync runs again.
        /// </summary>
        void CancelTokens()
        {
            var tokenSource = Interlocked.Exchange(ref receivingTokenSource, null);

            if (tokenSource != null && !tokenSource.IsCancellationRequested)
            {
                tokenSource.Cancel();
            }

            tokenSource.SafeDispose();
            receivingTask = null;

            // The send source is cancelled but kept, so StartSendingAsync sees a cancelled source
            // and replaces it.
            if (sendTokenSource != null && !sendTokenSource.IsCancellationRequested)
            {
                sendTokenSource.Cancel();
            }
        }

        public Task StartSendingAsync()
        {
            // Repeat calls do nothing while a live source exists; a null or cancelled source is
            // replaced with a new one.
            if (sendTokenSource != null && !sendTokenSource.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            _log.Trace("Starting sending.");
            sendTokenSource = new CancellationTokenSource();
            return Task.CompletedTask;
        }

        public Task StopSendingAsync()
        {
            // Cancelling also wakes senders waiting on the semaphore, because SendAsync waits with
            // this token.
            if (sendTokenSource == null || sendTokenSource.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            _log.Trace("Stopping sending.");
            sendTokenSource.Cancel();
            return Task.CompletedTask;
        }

        public async Task StartReceivingAsync()
        {
            // Only one receive loop may run at a time; a live token source means one is already
            // running.
            if (receivingTokenSource != null && !receivingTokenSource.IsCancellationRequested)
            {
                return;
            }

            _log.Trace("Starting receiving.");
            receivingTokenSource = new CancellationTokenSource();
            var cancellationToken = receivingTokenSource.Token;
            // StartNew with an async lambda yields a task of a task; awaiting it unwraps the inner
            // task, so receivingTask holds the receive loop itself. The method returns once the
            // loop reaches its first await.
            receivingTask = await Task.Factory.StartNew(() => ReceiveAsync(cancellationToken), cancellationToken, TaskCreationOptions.DenyChildAttach, _scheduler);
        }

        public async Task StopReceivingAsync()
        {
            if (receivingTokenSource == null || receivingTokenSource.IsCancellationRequested)
            {
                return;
            }

            _log.Trace("Stopping receiving.");

            try
            {
                // The task is read before CancelTokens clears the field; otherwise there would be
                // nothing left to wait for.
                var task = receivingTask;
                CancelTokens();

                if (task != null && !task.IsCompleted)
                {
                    // Waiting here means the loop has raised its Closed event and returned its
                    // buffers before this method returns.
                    await task.ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex, @"Stopping receiving error.");
                throw;
            }
            finally
            {
                _log.Trace("Receiving completed.");
            }
        }

        public event Func<ClosedEventArgs, Task>? ClosedAsync;

        /// <summary>
        /// Closing and disposing are the same operation; a second call does nothing because
        /// DisposeAsync checks _isDisposed.
        /// </summary>
        public Task CloseAsync()
        {
            GC.SuppressFinalize(this);
            return DisposeAsync(disposing: true);
        }

        public Task SendAsync(string message)
        {
            CheckOnDisposed();
            // The string is UTF-8 encoded and sent as a single Text frame.
            var encodedMessage = Encoding.UTF8.GetBytes(message);
            return SendAsync(new ArraySegment<byte>(encodedMessage), WebSocketMessageType.Text);
        }

        public Task SendAsync(ArraySegment<byte> buffer)
        {
            CheckOnDisposed();
            return SendAsync(buffer, WebSocketMessageType.Binary);
        }

        Task IDisposableAsync.DisposeAsync() => CloseAsync();

        protected virtual async Task DisposeAsync(bool disposing)
        {
            // The flag is set before any await, so sends that start during disposal fail in
            // CheckOnDisposed.
            if (disposing && !_isDisposed)
            {
                _log.Trace(@"Disposing Connection.");
                _isDisposed = true;
                // Receiving stops first, so the loop has ended before the socket is closed and
                // disposed under it.
                await StopReceivingAsync().ConfigureAwait(false);
                await StopSendingAsync().ConfigureAwait(false);

                try
                {
                    // CloseOutputAsync sends our close frame, and CloseAsync then completes the
                    // handshake. Any failure, for example on a socket the peer already dropped, is
                    // only logged so the rest of disposal still runs.
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Disposing Connection.", CancellationToken.None).ConfigureAwait(false);
                    await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, @"Disposing Connection.", CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _log.Info(ex, $@"Error during closing web socket. Reason: {ex.Message}");
                }

                _webSocket.SafeDispose();
                _webSocket = null;
                _sendLocker.SafeDispose();
                _sendLocker = null;
                // The shared default executor is left alone; only an executor made for this
                // connection is disposed.
                if (_executor != _defaultExecutor)
                    _executor.SafeDispose();
                _executor = null;

                _log.Info(@"Connection Disposed.");
            }
        }

        void CheckOnDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(@"Connection has been closed.");
            }
        }

        protected Task OnBinaryMessageReceivedAsync(BinaryMessageReceivedEventArgs e) => BinaryMessageReceivedAsync.SafeWhenInvokeAll(e);

        protected Task OnClosedAsync(ClosedEventArgs e) => ClosedAsync.SafeWhenInvokeAll(e);

        protected Task OnErrorAsync(Exception? exArg) => ErrorAsync.SafeWhenInvokeAll(exArg);

        /// <summary>
        /// Runs until cancelled, a Close frame arrives or an error occurs, and raises Closed on
        /// every one of these exits. Segments are rented for each message and returned before the
        /// next message; the joined buffer belongs to the handler dispatch.
        /// </summary>
        protected async Task ReceiveAsync(CancellationToken cancellationToken)
        {
            Exception? asyncEx = null;
            // Reused for every message and cleared after each one; the list holds one segment per
            // ReceiveAsync call.
            var messageBuffer = new List<ArraySegment<byte>>(20);

            try
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Rethrows a handler failure recorded by the previous message's error
                        // callback, which ends the loop through the general catch.
                        AsyncThrow(asyncEx);

                        var messageLength = 0;
                        WebSocketReceiveResult receiveResult;

                        while (true)
                        {
                            // A segment is added to the list before the receive call, so the
                            // finally block returns it even if the receive throws.
                            var messageSegment = new ArraySegment<byte>(_bufferPool.Rent(BufferSegmentSize));
                            messageBuffer.Add(messageSegment);
                            receiveResult = await _webSocket.ReceiveAsync(messageSegment, cancellationToken).ConfigureAwait(false);
                            messageLength += receiveResult.Count;

                            // A short read is trimmed to the bytes actually received, so the later
                            // copy takes no stale bytes: 4096 followed by 1000 yields segments of
                            // 4096 and 1000.
                            if (receiveResult.Count != messageSegment.Count)
                            {
                                messageBuffer[messageBuffer.Count - 1] = new ArraySegment<byte>(messageSegment.Array, 0, receiveResult.Count);
                            }

                            if (receiveResult.EndOfMessage)
                            {
                                break;
                            }
                        }

                        // Text and Binary are both delivered as raw bytes; text is not decoded
                        // here.
                        switch (receiveResult.MessageType)
                        {
                            case WebSocketMessageType.Binary:
                            case WebSocketMessageType.Text:
                                // The rented array may be longer than requested, so the view is
                                // limited to messageLength, e.g. 5096 for the example above.
                                var encodedMessage = new ArraySegment<byte>(_bufferPool.Rent(messageLength), 0, messageLength);
                                messageBuffer.Copy(encodedMessage);
                                // The segments go back to the pool as soon as they are copied,
                                // leaving only the joined buffer in use while the handler runs.
                                ReleaseBuffers(messageBuffer);

                                // After subscribers have finished, the joined buffer goes back to
                                // the pool.
                                async Task SendMessageAsync()
                                {
                                    await OnBinaryMessageReceivedAsync(new BinaryMessageReceivedEventArgs(encodedMessage));
                                    _bufferPool.Return(encodedMessage.Array, false);
                                }

                                // Passed as the executor's error callback: it records the
                                // exception for AsyncThrow at the next iteration and returns the
                                // joined buffer.
                                void ProcessAndReturn(Exception? exArg)
                                {
                                    asyncEx = exArg;
                                    _bufferPool.Return(encodedMessage.Array, false);
                                }

                                var errorCallback = new Action<Exception?>(ProcessAndReturn);
                                // The token and scheduler are the receive loop's own, so stopping
                                // receiving also reaches the executor.
                                await _executor.ExecuteAsync(cancellationToken, _scheduler, SendMessageAsync, errorCallback).ConfigureAwait(false);

                                break;

                            case WebSocketMessageType.Close:
                                _log.Info(@"Websocket connection is closing by remote side...");
                                // The remote close ends both directions; Closed reports whether a
                                // close frame was received, with the peer's status code and
                                // description.
                                CancelTokens();
                                await OnClosedAsync(new ClosedEventArgs(_webSocket.State == WebSocketState.CloseReceived || _webSocket.State == WebSocketState.Closed, (int)_webSocket.CloseStatus, _webSocket.CloseStatusDescription)).ConfigureAwait(false);

                                return;
                        }

                        ReleaseBuffers(messageBuffer);
                        // Trims the list back to its starting capacity after a message with many
                        // segments made it grow.
                        messageBuffer.Capacity = 20;
                    }
                }
                catch (WebSocketException wsok)
                {
                    // Socket failures raise Error and then Closed with code 0, after cancelling
                    // the tokens.
                    _log.Info($@"Websocket connection told: remote host closed connection prematurely. ERROR_CODE:{wsok.ErrorCode}.");
                    CancelTokens();
                    await OnErrorAsync(wsok).ConfigureAwait(false);
                    await OnClosedAsync(new ClosedEventArgs(false, 0, @"Connection closed.")).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // This is the normal path when StopReceivingAsync or disposal cancels the
                    // pending receive.
                    _log.Info(@"Websocket connection cancelled.");
                    CancelTokens();
                    await OnClosedAsync(new ClosedEventArgs(false, 0, @"Connection closed.")).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _log.Info(ex, $@"Websocket connection error. Reason: {ex.Message}");
                    CancelTokens();
                    await OnErrorAsync(ex).ConfigureAwait(false);
                    await OnClosedAsync(new ClosedEventArgs(false, 0, @"Connection closed due to error.")).ConfigureAwait(false);
                }
            }
            finally
            {
                // Returns any segments left from a message that was interrupted partway;
                // CancelTokens here does nothing if a catch block already ran it.
                ReleaseBuffers(messageBuffer);
                CancelTokens();
                _log.Info(@"Receiving loop ended.");
            }
        }

        private static void AsyncThrow(Exception? asyncEx)
        {
            if (asyncEx == null)
            {
                return;
            }

            // An AggregateException from the executor is flattened and its first inner exception
            // thrown, so the catch blocks see the real error type.
            throw asyncEx is AggregateException aggregateException ? aggregateException.Flatten().InnerException : asyncEx;
        }

        private void ReleaseBuffers(List<ArraySegment<byte>> buffers)
        {
            foreach (var segment in buffers)
            {
                _bufferPool.Return(segment.Array, false);
            }

            // Clearing keeps the same arrays from being returned to the pool twice by later calls.
            buffers.Clear();
        }

        protected async Task SendAsync(ArraySegment<byte> message, WebSocketMessageType type)
        {
            // Sending needs StartSendingAsync first and stops working after StopSendingAsync or
            // any end of receiving.
            if (sendTokenSource == null || sendTokenSource.IsCancellationRequested)
            {
                throw new InvalidOperationException(@"Sending token is canceled.");
            }

            // The token is taken once, so a later replacement of sendTokenSource does not affect
            // this send.
            var sToken = sendTokenSource.Token;
            _log.Trace($@"<SEND>. Data length:{message.Count}.");
            await _sendLocker.WaitAsync(sToken).ConfigureAwait(false);

            try
            {
                _log.Trace($@"<SENDing>. Data length:{message.Count}.");
                // endOfMessage is true, so each call sends exactly one complete message.
                await _webSocket.SendAsync(message, type, true, sToken).ConfigureAwait(false);
                _log.Trace($@"<SENT>. Data length:{message.Count}.");
            }
            catch (Exception ex)
            {
                _log.Info(ex, @"<SEND COULD NOT COMPLETED>. Data length:{0}. SendToken:{1}. ReceivingToken:{2}. ReceivingTask:{3}.", message.Count, sendTokenSource != null, receivingTokenSource != null, receivingTask != null);
                throw;
            }
            finally
            {
                // Released in finally, so a failed or cancelled send does not block later senders.
                _ = _sendLocker.Release();
            }
        }
        #region Builder
        /// <summary>
        /// The constructor applies the defaults: concurrency 1, default scheduler and the
        /// unbuffered pool. Each setter returns the builder, so the setters can be chained before
        /// Build.
        /// </summary>
        public class Builder
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private IArrayPool<byte>? _bufferPool;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private IExecutor? _executor;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskScheduler? _scheduler;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly WebSocket _websocket;

            public Builder(WebSocket webSocket)
            {
                Requires.NotNull(webSocket, $@"{nameof(webSocket)} constructor parameter");
                _websocket = webSocket;

                Concurrency(1);
                Scheduler(null);
                ArrayPool(null);
            }
            public Builder ArrayPool(IArrayPool<byte>? arrayPool)
            {
                // A null pool selects UnbufferedArrayPool's shared default.
                _bufferPool = arrayPool ?? UnbufferedArrayPool<byte>.Default;
                return this;
            }

            public WebSocketConnection Build() => new WebSocketConnection(_websocket, _bufferPool, _scheduler, _executor);

            public Builder Concurrency(int concurrency)
            {
                // Zero or negative values are rejected before any executor is created.
                Requires.Range((concurrency > 0), $@"{nameof(concurrency)} constructor parameter", @"Concurrency has to be a positive number");

                // Concurrency 1 reuses the shared synchronous executor, while 4 creates a new
                // AsynchronousExecutor(4) that the connection disposes when it closes.
                _executor = concurrency == 1
                    ? _defaultExecutor
                    : new AsynchronousExecutor(concurrency);

                return this;
            }

            public Builder Scheduler(TaskScheduler? scheduler)
            {
                _scheduler = scheduler ?? TaskScheduler.Default;
                return this;
            }
        }
        #endregion
    }
}
