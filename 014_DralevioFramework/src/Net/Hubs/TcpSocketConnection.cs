/*
 * Wraps a connected TCP socket as a hub connection that sends byte segments and pushes received
 * bytes to async event handlers. Sending and receiving each have their own cancellation source and
 * are switched on and off independently through the start and stop methods. Sends must follow
 * StartSendingAsync and are serialized by a one-slot semaphore. StartReceivingAsync runs a polling
 * loop on the configured scheduler that rents pooled buffers and hands them to the executor, which
 * raises BinaryMessageReceivedAsync. The loop ends by remote close, cancellation or error, raising
 * ClosedAsync (after ErrorAsync on error), and CloseAsync stops both directions, shuts down the
 * socket and disposes owned resources.
 */
namespace Dralevio.Framework.Net.Hubs
{
    using Buffers;
    using Diagnostic;
    using Microsoft;
    using System;
    using System.Diagnostics;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using Threading;

    /// <summary>
    /// Instances are made through the nested Builder, which supplies the socket, pool, scheduler
    /// and executor defaults.
    /// </summary>
    public class TcpSocketConnection : IHubConnection, ICloseStateController, IDisposableAsync
    {
        /// <summary>
        /// Size requested from the pool for each receive, so one Receive call yields at most the
        /// rented array's length in bytes.
        /// </summary>
        protected const int BufferSegmentSize = 1024 * 4;

        #region identity

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ILogger Logger = LoggerFactory.Default.Create(typeof(TcpSocketConnection));

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IExecutor DefaultExecutor = new SynchronizedExecutor();

        #endregion

        #region fields

        /// <summary>
        /// Live while sending is allowed; a null or cancelled source makes SendAsync throw.
        /// </summary>
        protected CancellationTokenSource sendTokenSource;

        /// <summary>
        /// Replaced with null by CancelTokens, so a null value means receiving is stopped.
        /// </summary>
        protected CancellationTokenSource receivingTokenSource;

        protected Socket socket;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IExecutor executor;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TaskScheduler scheduler;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Task receivingTask;

        /// <summary>
        /// Admits one sender at a time so concurrent SendAsync calls do not interleave their
        /// Socket.Send calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IArrayPool<byte> arrayPool;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ILogger logger;

        /// <summary>
        /// Set once at the start of closing; blocks new sends and makes repeated close calls do
        /// nothing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool closeRequested;

        #endregion

        /// <summary>
        /// Internal so callers go through Builder, which fills in any setting they leave unset.
        /// </summary>
        internal TcpSocketConnection(Socket socket, IArrayPool<byte> arrayPool, TaskScheduler scheduler, IExecutor executor)
        {
            this.socket = socket;
            this.scheduler = scheduler;
            this.arrayPool = arrayPool;
            this.executor = executor;

            // Starts with the shared class logger; callers may replace it per instance through
            // Log.
            Log = Logger;
        }

        /// <summary>
        /// Raised by the receive loop when it fails, before ClosedAsync is raised with the error
        /// reason.
        /// </summary>
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public event Func<Exception, Task> ErrorAsync;

        public ILogger Log
        {
            get => logger;
            set => logger = value;
        }

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public event Func<BinaryMessageReceivedEventArgs, Task> BinaryMessageReceivedAsync;

        /// <summary>
        /// Raised by the receive loop on remote close, cancellation or error, each with its own
        /// reason text.
        /// </summary>
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public event Func<ClosedEventArgs, Task> ClosedAsync;

        public Task StartSendingAsync()
        {
            // Idempotent: a new source is made only when none exists or the previous one was
            // cancelled, so sending can be restarted after a stop.
            if (sendTokenSource != null && !sendTokenSource.IsCancellationRequested)
                return Task.CompletedTask;

            Log.Trace("Starting sending operations...");

            sendTokenSource = new CancellationTokenSource();

            return Task.CompletedTask;
        }

        public Task StopSendingAsync()
        {
            if (sendTokenSource == null || sendTokenSource.IsCancellationRequested)
                return Task.CompletedTask;

            Log.Trace("Stopping sending operations...");

            sendTokenSource.Cancel();

            return Task.CompletedTask;
        }

        public async Task StartReceivingAsync()
        {
            // Returns early when a receive loop is already active, so at most one loop is started
            // per active token.
            if (receivingTokenSource != null && !receivingTokenSource.IsCancellationRequested)
                return;

            Log.Trace("Starting receiving operations...");

            receivingTokenSource = new CancellationTokenSource();

            var token = receivingTokenSource.Token;

            // StartNew with an async lambda yields a Task<Task>; awaiting it unwraps to the inner
            // ReceiveAsync task, which is kept so StopReceivingAsync can wait for the loop to
            // finish.
            receivingTask = await Task.Factory.StartNew(
                    () => ReceiveAsync(token), token, TaskCreationOptions.DenyChildAttach, scheduler);
        }

        public async Task StopReceivingAsync()
        {
            if (receivingTokenSource == null || receivingTokenSource.IsCancellationRequested)
                return;

            Log.Trace("Stopping receiving operations...");

            try
            {
                // Captured before CancelTokens, because CancelTokens sets receivingTask to null.
                var task = receivingTask;
                CancelTokens();

                if (task != null && !task.IsCompleted)
                {
                    // Waits for the loop to notice the cancelled token, which takes up to one 200
                    // ms polling delay or the current executor call.
                    await task.ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Info(e, "Unable to stop an async background receiving task.");
                throw;
            }
            finally
            {
                Log.Trace("Stopped current receiving tasks.");
            }
        }

        public Task CloseAsync()
        {
            GC.SuppressFinalize(this);
            // Routes both public close and IDisposableAsync disposal into the same one-time
            // shutdown path.
            return DisposeAsync(true);
        }

        /// <summary>
        /// Sends the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <exception cref="System.InvalidOperationException">Sending failed.</exception>
        public async Task SendAsync(ArraySegment<byte> buffer)
        {
            CheckDisposed();

            if (sendTokenSource == null || sendTokenSource.IsCancellationRequested)
                throw new InvalidOperationException("There are no any active sending operations.");

            var token = sendTokenSource.Token;

            Log.Trace("Adding data of length {0} to buffer...", buffer.Count);

            // The wait observes the send token, so stopping sending also releases callers still
            // queued for the lock.
            await sendLock.WaitAsync(token).ConfigureAwait(false);

            try
            {
                Log.Trace("Sending data of length {0}...", buffer.Count);

                var data = buffer.Array;

                // Socket.Send here takes a whole array, so a segment that does not span its array
                // is copied out first; for example a 10-byte segment at offset 4 of a 64-byte
                // array becomes a new 10-byte array.
                if (buffer.Count != buffer.Array.Length)
                {
                    data = new byte[buffer.Count];
                    Array.Copy(buffer.Array, buffer.Offset, data, 0, buffer.Count);
                }

                socket.Send(data);

                Log.Trace("Successfully sent data of length {0}.", buffer.Count);
            }
            catch (Exception e)
            {
                Log.Info(e,
                    "Failure during sending data of length {0}...\nSettings: token:{1}, receivingToken:{2}, receivingTask:{3}.",
                    buffer.Count, sendTokenSource != null, receivingTokenSource != null, receivingTask != null);
                // Rethrown after logging, and the finally block still releases the lock for the
                // next sender.
                throw;
            }
            finally
            {
                sendLock.Release();
            }
        }

        async Task IDisposableAsync.DisposeAsync()
        {
            await CloseAsync();
        }

        protected virtual async Task DisposeAsync(bool disposing)
        {
            if (disposing && !closeRequested)
            {
                Log.Trace("Closing a transport connection...");

                // Set before stopping so that CheckDisposed rejects sends that arrive while the
                // socket is being shut down.
                closeRequested = true;

                await StopReceivingAsync().ConfigureAwait(false);
                await StopSendingAsync().ConfigureAwait(false);

                try
                {
                    // Endpoints are read before Close because they are no longer available from a
                    // closed socket, and they are needed for the log line.
                    var localSocket = socket.LocalEndPoint;
                    var remote = socket.RemoteEndPoint;

                    // Closing connection from a client side.
                    socket.Shutdown(SocketShutdown.Send);
                    var buffer = new byte[1024];
                    // Drains bytes already buffered by the peer before closing; the data is
                    // discarded.
                    while (socket.Available > 0)
                        socket.Receive(buffer);

                    socket.Close();

                    Log.Trace("Closed a transport connection [{0}-{1}].", localSocket, remote);
                }
                catch (Exception e)
                {
                    Log.Info(e, "Failed while closing a transport connection: {0}.", e.Message);
                }

                socket.SafeDispose(null);
                sendLock.SafeDispose(null);
                // DefaultExecutor is one static instance shared by every connection, so only an
                // executor made for this connection is disposed.
                if (executor != DefaultExecutor)
                    executor.SafeDispose(null);
                Log.Info("Transport has been closed.");
            }
        }

        private void CheckDisposed()
        {
            if (closeRequested)
                throw new ObjectDisposedException(typeof(TcpSocketConnection).Name);
        }

        private void CancelTokens()
        {
            // Exchange lets only one of the concurrent callers (stop, close, or the receive loop's
            // own exit paths) take and cancel the receive source.
            var tokenSource = Interlocked.Exchange(ref receivingTokenSource, null);

            if (tokenSource != null && !tokenSource.IsCancellationRequested)
                tokenSource.Cancel();

            tokenSource.SafeDispose(null);
            receivingTask = null;

            // Receiving ending also ends sending, so after a remote close or receive error
            // SendAsync throws until StartSendingAsync is called again.
            if (sendTokenSource != null && !sendTokenSource.IsCancellationRequested)
                sendTokenSource.Cancel();
        }

        private Task InvokeMessageReceivedHandlers(BinaryMessageReceivedEventArgs eventArgs) =>
            BinaryMessageReceivedAsync.SafeWhenInvokeAll(eventArgs);

        private Task InvokeClosedHandlers(ClosedEventArgs eventArgs) =>
            ClosedAsync.SafeWhenInvokeAll(eventArgs);

        private Task InvokeErrorHandlers(Exception exc) => ErrorAsync.SafeWhenInvokeAll(exc);

        private async Task ReceiveAsync(CancellationToken token)
        {
            Exception error = null;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Rethrows a failure recorded by the executor's error callback in the previous
                    // iteration, sending the loop into the general error path.
                    TcpSocketConnection.ThrowIfWrapped(error);

                    // Waiting for data.
                    if (socket.Available == 0)
                    {
                        // A socket that polls readable while no bytes are available means the peer
                        // closed the connection, so that case is treated as a remote close.
                        if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                        {
                            Log.Info("Remote host has closed the connection.");
                            CancelTokens();
                            await InvokeClosedHandlers(new ClosedEventArgs(false, 0, "Closed by remote host."))
                                .ConfigureAwait(false);
                            return;
                        }

                        // No data and no close: wait 200 ms and poll again instead of blocking in
                        // Receive, so cancellation is seen between polls.
                        await Task.Delay(200);
                        continue;
                    }

                    // Receive data from the client.
                    var segment = new ArraySegment<byte>(arrayPool.Rent(BufferSegmentSize));
                    var recCount = socket.Receive(segment.Array);

                    // Trims the segment to the bytes read; for example a 4096-byte rented array
                    // with 150 bytes received becomes a segment of offset 0 and count 150.
                    if (recCount != segment.Count)
                    {
                        segment = new ArraySegment<byte>(segment.Array, 0, recCount);
                    }

                    await executor.ExecuteAsync(token, scheduler, async () =>
                    {
                        // A zero-byte read raises no message event, but the buffer is still
                        // returned to the pool.
                        if (segment.Count > 0)
                        {
                            await InvokeMessageReceivedHandlers(new BinaryMessageReceivedEventArgs(segment));
                        }

                        arrayPool.Return(segment.Array, false);
                    }, ex =>
                    {
                        // The failure path also returns the buffer, so each rented array goes back
                        // to the pool whether handlers succeed or throw.
                        arrayPool.Return(segment.Array, false);
                        error = ex;
                    }).ConfigureAwait(false);
                }

                // The loop exits only when the token is cancelled, so this throw routes that exit
                // into the cancellation branch, which raises ClosedAsync with the request reason.
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                Log.Info("Receiving operations have been cancelled.");

                CancelTokens();

                await InvokeClosedHandlers(new ClosedEventArgs(false, 0, "Closed by request."))
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Info(e, "Listening was closed: {0}", e.Message);

                CancelTokens();

                await InvokeErrorHandlers(e).ConfigureAwait(false);
                await InvokeClosedHandlers(new ClosedEventArgs(false, 0, "Closed due an error."))
                    .ConfigureAwait(false);
            }
            finally
            {
                // Runs on every exit, including after the catch branches that already called it;
                // the Exchange makes later calls find a null receive source.
                CancelTokens();
                Log.Info("Stopped receiving operations.");
            }
        }

        /// <summary>
        /// Fluent configuration for a connection; defaults are the shared DefaultExecutor,
        /// TaskScheduler.Default and the default UnbufferedArrayPool.
        /// </summary>
        public class Builder
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private IArrayPool<byte> arrayPool;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private IExecutor executor;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private TaskScheduler scheduler;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Socket connection;

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            /// <param name="socket">The socket.</param>
            public Builder(Socket socket)
            {
                connection = socket;
                executor = DefaultExecutor;
                scheduler = TaskScheduler.Default;
                arrayPool = UnbufferedArrayPool<byte>.Default;
            }

            public Builder ArrayPool(IArrayPool<byte> arrayPool)
            {
                this.arrayPool = arrayPool;
                return this;
            }

            /// <summary>
            /// Builds this instance.
            /// </summary>
            public TcpSocketConnection Build() =>
                new TcpSocketConnection(connection, arrayPool, scheduler, executor);

            /// <summary>
            /// Limits this instance.
            /// </summary>
            /// <param name="concurrency">The limit.</param>
            public Builder Concurrency(int concurrency)
            {
                Requires.Range(concurrency > 0, nameof(concurrency), "Only positive integers are allowed.");

                // A limit of 1 reuses the shared DefaultExecutor; any other limit creates an
                // AsynchronousExecutor that the connection disposes when closed.
                executor = concurrency == 1 ? DefaultExecutor : new AsynchronousExecutor(concurrency);

                return this;
            }

            /// <summary>
            /// Executes the specified scheduler.
            /// </summary>
            /// <param name="scheduler">The scheduler.</param>
            public Builder Scheduler(TaskScheduler scheduler)
            {
                this.scheduler = scheduler;
                return this;
            }
        }
        
        /// <summary>
        /// Rethrows a stored error, unwrapping nested AggregateExceptions to their first inner
        /// exception; for example Aggregate(Aggregate(IOException)) throws the IOException, and a
        /// non-aggregate is thrown unchanged.
        /// </summary>
        private static void ThrowIfWrapped(Exception e)
        {
            if (e == null)
                return;

            Exception result = e is AggregateException ae
                ? ae.Flatten().InnerException
                : null;
            result = result ?? e;
            throw result;
        }
    }
}
