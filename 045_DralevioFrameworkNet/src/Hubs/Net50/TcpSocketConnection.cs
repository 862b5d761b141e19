/*
 * Wraps an already connected Socket as a hub connection whose sending and receiving are switched
 * on and off separately through cancellation token sources. The receive loop runs as a task on the
 * configured scheduler. It reads chunks of at most 4096 bytes into pooled arrays and hands each
 * chunk to an executor, which raises BinaryMessageReceivedAsync and then returns the array. A
 * handler failure is stored and rethrown by the loop on its next pass. Sends go through a one-slot
 * semaphore and work only after StartSendingAsync. Ending the loop for any reason also cancels
 * sending and raises ClosedAsync, and CloseAsync stops both sides before shutting down the socket.
 */
namespace Dralevio.Framework.Net.Hubs.Net50
{
    using Dralevio.Framework.Buffers;
    using Dralevio.Framework.Threading;
    using System;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    public class TcpSocketConnection : IHubConnection, ICloseStateController, IDisposableAsync
    {
        private static readonly Diagnostic.ILogger Logger = Diagnostic.LoggerFactory.Default.Create(nameof(TcpSocketConnection));
        /// <summary>
        /// Shared by every connection built with concurrency 1, which is why disposal skips it.
        /// </summary>
        private static readonly IExecutor DefaultExecutor = new SynchronizedExecutor();
        protected const int BufferSegmentSize = 4096;
        /// <summary>
        /// One slot, so at most one socket send is in flight at a time.
        /// </summary>
        private SemaphoreSlim sendSemaphore = new SemaphoreSlim(1, 1);
        protected CancellationTokenSource sendTokenSource;
        protected CancellationTokenSource receivingTokenSource;
        protected Socket socket;

        private IExecutor executor;
        private readonly TaskScheduler scheduler;
        private Task receiveTask;
        private readonly IArrayPool<byte> arrayPool;
        private Diagnostic.ILogger log;
        /// <summary>
        /// Set once disposal begins; it makes SendAsync throw and turns later DisposeAsync calls
        /// into no-ops.
        /// </summary>
        private bool closing;

        internal TcpSocketConnection(Socket socket, IArrayPool<byte> arrayPool, TaskScheduler scheduler, IExecutor executor)
        {
            this.socket = socket;
            this.scheduler = scheduler;
            this.arrayPool = arrayPool;
            this.executor = executor;
            this.Log = Logger;
        }

        /// <inheritdoc/> 
        public event Func<Exception, Task> ErrorAsync;

        /// <inheritdoc/> 
        public Diagnostic.ILogger Log { get => this.log; set => this.log = value; }

        /// <inheritdoc/> 
        public event Func<BinaryMessageReceivedEventArgs, Task> BinaryMessageReceivedAsync;

        /// <inheritdoc/>
        public event Func<ClosedEventArgs, Task> ClosedAsync;

        /// <inheritdoc/>
        public Task StartSendingAsync()
        {
            // A live source means sending is already on. A missing or cancelled one is replaced,
            // so sending can be restarted after a stop.
            if (this.sendTokenSource != null && !this.sendTokenSource.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            this.Log.Trace("Starting the sending process.");
            this.sendTokenSource = new CancellationTokenSource();

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task StopSendingAsync()
        {
            if (this.sendTokenSource == null || this.sendTokenSource.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            this.Log.Trace("Sening process is being stopped.");
            // Cancels a send that is waiting on the semaphore or writing to the socket with this
            // token. The source is not disposed here.
            this.sendTokenSource.Cancel();

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public async Task StartReceivingAsync()
        {
            if (this.receivingTokenSource != null && !this.receivingTokenSource.IsCancellationRequested)
            {
                return;
            }

            this.Log.Trace("Starting the receiving process.");

            this.receivingTokenSource = new CancellationTokenSource();
            var cancellationToken = this.receivingTokenSource.Token;

            // StartNew with an async lambda yields a Task<Task>. Awaiting it unwraps the outer
            // task, so receiveTask holds the loop itself. This method returns once the loop first
            // yields, not when it ends.
            this.receiveTask = await Task.Factory
                .StartNew(() => this.ReceivingThreadAsync(cancellationToken), cancellationToken, TaskCreationOptions.DenyChildAttach, this.scheduler);
        }

        /// <inheritdoc/>
        public async Task StopReceivingAsync()
        {
            if (this.receivingTokenSource == null || this.receivingTokenSource.IsCancellationRequested)
            {
                return;
            }

            this.Log.Trace("Receiving process is being stopped.");

            try
            {
                // Copied first because TryCancelReceiveToken sets receiveTask to null.
                var task = this.receiveTask;
                this.TryCancelReceiveToken();
                if (task != null && !task.IsCompleted)
                {
                    // Waiting here means the loop's catch and finally blocks, including
                    // ClosedAsync, have run before the stop completes.
                    await task.ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            catch (Exception exception)
            {
                this.Log.Info(exception, "Failed to stop the receiving process.");
                throw;
            }
            finally
            {
                this.Log.Trace("Receiving has been stopped.");
            }
        }

        /// <inheritdoc/>
        public Task CloseAsync()
        {
            GC.SuppressFinalize(this);
            return this.DisposeAsync(disposing: true);
        }

        /// <inheritdoc/>
        public async Task SendAsync(ArraySegment<byte> buffer)
        {
            this.VerifyNotDisposed();

            // A local copy keeps this send on one token even if the field is replaced by a
            // concurrent restart.
            var sendToken = this.sendTokenSource;
            if (sendToken == null || sendToken.IsCancellationRequested)
            {
                throw new InvalidOperationException("This client has stopped the sending process.");
            }

            var cancellationToken = sendToken.Token;
            this.Log.Trace("Sending a message of {0} bytes.", buffer.Count);

            // The wait sits outside the try. If sending is stopped while queued, WaitAsync throws
            // and Release is not called for a slot that was never taken.
            await this.sendSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                this.Log.Trace("Entering sending semaphore {0} bytes.", buffer.Count);
                await this.socket.SendAsync(buffer, SocketFlags.None, cancellationToken).ConfigureAwait(false);
                this.Log.Trace("Exiting sending semaphore {0} bytes.", buffer.Count);
            }
            catch (Exception exception)
            {
                this.Log.Info(exception, "Failed to send {0} bytes; sendTokenSource: {1}; receivingTokenSource: {2}; receiveTask: {3}", buffer.Count, sendTokenSource != null, receivingTokenSource != null,  receiveTask != null);
                throw;
            }
            finally
            {
                this.sendSemaphore.Release();
            }
        }

        async Task IDisposableAsync.DisposeAsync()
            => await this.CloseAsync();

        /// <summary>
        /// Close the connection..
        /// </summary>
        /// <param name="disposing">
        /// A flag to indicate if resources need to be disposed.
        /// </param> 
        protected virtual async Task DisposeAsync(bool disposing)
        {
            // A false flag does nothing, and because of the closing check a second close returns
            // at once.
            if ((!disposing) || (this.closing))
            {
                return;
            }

            this.Log.Trace("The client and all resources are being disposed.");
            this.closing = true;

            // Receive is stopped first. That awaits the loop and also cancels sending, so
            // StopSendingAsync only acts if sending was still live. The socket is shut down only
            // after both.
            await this.StopReceivingAsync().ConfigureAwait(continueOnCapturedContext: false);
            await this.StopSendingAsync().ConfigureAwait(continueOnCapturedContext: false);
            {
                try
                {
                    // Shutdown can throw, for example on a socket that is no longer connected. It
                    // is caught so the disposals below still run.
                    this.socket.Shutdown(SocketShutdown.Both);
                    this.socket.Close();
                }
                catch (Exception exception)
                {
                    this.Log.Info(exception, "Some unknown exception has been raised on socket.Shutdown({0}.Both) and socket.close.", exception.Message);
                }

                this.socket.SafeDispose();
                this.sendSemaphore.SafeDispose();
                // Only an executor built by Builder.Concurrency with a value above 1 belongs to
                // this connection.
                if (this.executor != DefaultExecutor)
                    this.executor.SafeDispose();
            }

            this.Log.Info("The client and all resources are disposed.");
        }

        private void VerifyNotDisposed()
        {
            if (this.closing)
            {
                throw new ObjectDisposedException(nameof(TcpSocketConnection));
            }
        }

        private void TryCancelReceiveToken()
        {
            // The exchange hands the source to exactly one caller. Later calls from the loop's
            // catch, its finally or StopReceivingAsync read null and skip the cancel.
            var tokenSource = Interlocked.Exchange(ref this.receivingTokenSource, null);

            if (tokenSource != null && !tokenSource.IsCancellationRequested)
            {
                tokenSource.Cancel();
            }

            tokenSource.SafeDispose();
            this.receiveTask = null;

            // Stopping receive also stops sending, so a dead read side leaves no usable send side.
            if (this.sendTokenSource != null && !this.sendTokenSource.IsCancellationRequested)
            {
                this.sendTokenSource.Cancel();
            }
        }

        private async Task ReceivingThreadAsync(CancellationToken cancellationToken)
        {
            Exception failure = null;

            try
            {
                // If the token is cancelled between iterations, the loop exits without an
                // exception and only the finally block runs.
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Rethrows a handler failure stored by the previous iteration's error
                    // callback, so that failure ends the loop through the catch blocks below.
                    ThrowFlattened(failure);

                    // A fresh array is rented each pass. Exactly one of the two executor callbacks
                    // below returns it to the pool.
                    var buffer = new ArraySegment<byte>(this.arrayPool.Rent(BufferSegmentSize));
                    // If no data arrives for 10 minutes, the linked token cancels the receive. The
                    // loop then ends through the OperationCanceledException path and reports
                    // "connection stoppped".
                    using (var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(10)))
                    using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                    {
                        var received = await this.socket.ReceiveAsync(buffer, SocketFlags.None, linkedTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
                        // Zero bytes means the peer shut down its side.
                        if (received == 0)
                        {
                            throw new OperationCanceledException("The peer closed the connection."); // else the loop spins on the closed socket
                        }
                        // The pool may hand out a larger array than requested, so the segment is
                        // trimmed to what was read. For example, 1500 bytes read into a 4096-byte
                        // array become the segment offset 0, count 1500.
                        if (received != buffer.Count)
                        {
                            buffer = new ArraySegment<byte>(buffer.Array, 0, received);
                        }
                    }

                    // buffer is declared inside the loop, so each callback captures its own
                    // segment. failure is written by the error callback and checked at the top of
                    // the next pass.
                    await this.executor.ExecuteAsync(cancellationToken, this.scheduler, async () =>
                    {
                        if (buffer.Count != 0)
                        {
                            await this.OnBinaryMessageReceivedAsync(new BinaryMessageReceivedEventArgs(buffer));
                        }

                        // The array goes back to the pool after the handlers finish. Subscribers
                        // must copy any bytes they want to keep.
                        this.arrayPool.Return(buffer.Array, false);
                    }, exception =>
                    {
                        this.arrayPool.Return(buffer.Array, false);
                        failure = exception;
                    }).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            catch (OperationCanceledException)
            {
                this.Log.Info("Canceled receive loop; executing client close.");

                this.TryCancelReceiveToken();
                await this.OnClosedAsync(new ClosedEventArgs(false, 0, "connection stoppped")).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exception)
            {
                this.Log.Info(exception, "Network error on receiving thread; closing connection; details: {0}.", exception.Message);

                // The token is cancelled before ErrorAsync and then ClosedAsync are raised, so
                // handlers see sending already stopped.
                this.TryCancelReceiveToken();
                await this.OnErrorAsync(exception).ConfigureAwait(continueOnCapturedContext: false);
                await this.OnClosedAsync(new ClosedEventArgs(false, 0, "connection failed")).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // Also covers the normal loop exit, which neither catch block sees.
                this.TryCancelReceiveToken();
                this.Log.Info("Receiving thread has finished."); // for the time being, all exceptions lead to a closed client
            }
        }

        private Task OnBinaryMessageReceivedAsync(BinaryMessageReceivedEventArgs arguments)
            => this.BinaryMessageReceivedAsync.SafeWhenInvokeAll(arguments);

        private Task OnClosedAsync(ClosedEventArgs arguments)
            => this.ClosedAsync.SafeWhenInvokeAll(arguments);

        private Task OnErrorAsync(Exception exception)
            => this.ErrorAsync.SafeWhenInvokeAll(exception);

        private static void ThrowFlattened(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            // Flatten collapses nested aggregates, and the first inner exception is thrown. For
            // example, AggregateException(AggregateException(IOException)) throws the IOException.
            // Other exceptions are thrown as they are.
            var unpackedException = exception is AggregateException aggregateException ? aggregateException.Flatten().InnerException : null;
            unpackedException ??= exception;

            throw unpackedException;
        }

        /// <summary>
        /// Without further calls, Build uses the shared executor, TaskScheduler.Default and
        /// UnbufferedArrayPool&lt;byte&gt;.Default.
        /// </summary>
        public class Builder
        {
            private IArrayPool<byte> arrayPool;
            private IExecutor executor;
            private TaskScheduler scheduler;
            private readonly Socket socket;

            public Builder(Socket socket)
            {
                this.socket = socket;
                this.executor = DefaultExecutor;
                this.scheduler = TaskScheduler.Default;
                this.arrayPool = UnbufferedArrayPool<byte>.Default;
            }

            public Builder ArrayPool(IArrayPool<byte> arrayPool)
            {
                this.arrayPool = arrayPool;
                return this;
            }

            /// <summary>
            /// Each call creates a new connection over the same socket.
            /// </summary>
            public TcpSocketConnection Build() => new TcpSocketConnection(this.socket, this.arrayPool, this.scheduler, this.executor);

            /// <summary>
            /// A value of 1 reuses the shared executor, and larger values create an
            /// AsynchronousExecutor that the connection disposes on close. Zero or negative values
            /// are rejected.
            /// </summary>
            public Builder Concurrency(int concurrency)
            {
                Microsoft.Requires.Range(concurrency > 0, nameof(concurrency), "Concurrency cannot be zero.");
                this.executor = concurrency switch
                {
                    1 => DefaultExecutor,
                    _ => new AsynchronousExecutor(concurrency),
                };
                return this;
            }

            public Builder Scheduler(TaskScheduler scheduler)
            {
                this.scheduler = scheduler;
                return this;
            }
        }
    }
}
