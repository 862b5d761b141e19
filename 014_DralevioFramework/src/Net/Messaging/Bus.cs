/*
 * Sends typed requests and matches them to responses over a byte-level sender and receiver, which
 * share one message serializer. SendAsync registers a completion source under the request's Id and
 * serializes and sends the request. It then waits until the receive handler deserializes a
 * response with the same Id and completes that source, or until timeout or cancellation ends the
 * wait. Received messages that are not responses are raised as requests to subscribers. The
 * receive handler is attached only between OnStartAsync and OnStopAsync, so responses can arrive
 * only while the processor is started.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;
using Microsoft.VisualStudio.Threading;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Processing;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Correlation relies on a response carrying the same Id as its request; observers are notified
    /// through events at send, receive, completion and timeout.
    /// </summary>
    public class Bus<TRequest, TResponse> : ProcessorWithCancellationToken, IBus<TRequest, TResponse>
        where TRequest : MessageRequest
        where TResponse : MessageResponse
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBinarySerializer<Message> _messageSerializer;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReceiver<ArraySegment<byte>> _receiver;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISender<ArraySegment<byte>> _sender;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<int, TaskCompletionSource<TResponse>> _tasks = new ConcurrentDictionary<int, TaskCompletionSource<TResponse>>();

        public Bus(
            ILoggerFactory loggerFactory,
            ISender<ArraySegment<byte>> sender,
            IReceiver<ArraySegment<byte>> receiver,
            IBinarySerializer<Message> messageSerializer)
            : this(loggerFactory.Create(nameof(Bus<TRequest, TResponse>)), sender, receiver, messageSerializer)
        {
        }

        /// <summary>
        /// The logger is checked after the base constructor has already received it, so a null
        /// logger reaches the base before this check runs.
        /// </summary>
        public Bus(
            ILogger logger,
            ISender<ArraySegment<byte>> sender,
            IReceiver<ArraySegment<byte>> receiver,
            IBinarySerializer<Message> messageSerializer)
            : base(logger)
        {
            Requires.NotNull(sender, nameof(sender));
            Requires.NotNull(receiver, nameof(receiver));
            Requires.NotNull(messageSerializer, nameof(messageSerializer));
            Requires.NotNull(logger, nameof(logger));

            _sender = sender;
            _receiver = receiver;
            _messageSerializer = messageSerializer;
        }

        public event Func<TRequest, TResponse, TimeSpan, Task> RequestResponseProcessedAsync;

        public event Func<TRequest, Task> ResponseTimedOutAsync;

        public event Func<Message, Task> MessageSentAsync;

        public event Func<Message, Task> MessageReceivedAsync;

        public event Func<TRequest, Task> RequestReceivedAsync;

        /// <summary>
        /// Reports only the sender's state; the receiver's state is not consulted.
        /// </summary>
        public bool IsActive => _sender.IsActive;

        /// <summary>
        /// The returned response always has Ok status; cancellation, timeout and send failures
        /// surface as SendingFailedException or ResponseTimedOutException, and a non-Ok status as
        /// ServerException.
        /// </summary>
        public async Task<TResponse> SendAsync(TRequest message, CancellationToken cancellationToken)
        {
            Requires.NotNull(message, nameof(message));

            // Create task completion source and try to register it in tasks records
            if (!IsActive)
                throw new NotConnectedException($"Cannot send message because connection is down.");

            var taskCompletionSource = new TaskCompletionSource<TResponse>();

            // A failed add means a pending entry already uses this Id; that entry is removed and
            // faulted with TimeoutException, so its own waiting SendAsync ends as a timeout.
            if (!_tasks.TryAdd(message.Id, taskCompletionSource))
            {
                // Don't expect that to happen, but for any case let's cleanup as much as possible and retry
                if (_tasks.TryRemove(message.Id, out var existingTask))
                {
                    // Existing task was not removed from the registry
                    existingTask.SetException(new TimeoutException());
                }

                // Fails only if another caller registered the same Id between the removal and this
                // add.
                if (!_tasks.TryAdd(message.Id, taskCompletionSource))
                {
                    // Expect that to never happen, but for any case let's fail
                    throw new SendingFailedException("Failed to register new task. Please restore the connection and try again.");
                }
            }

            // Measures the full round trip including serialization and sending; processStopWatch
            // below starts only after the send and the sent notification.
            var stopWatch = Stopwatch.StartNew();

            try
            {
                try
                {
                    var bytes = _messageSerializer.Serialize(message);
                    await _sender.SendAsync(bytes).ConfigureAwait(false);

                    // Notify observers
                    await OnMessageSentAsync(message).ConfigureAwait(false);
                    var processStopWatch = Stopwatch.StartNew();

                    TraceOrDebug("Waiting for response: {0} {1}", "Waiting for response: {0}", message, message.Content);

                    // WithTimeout throws TimeoutException after one minute, and each
                    // WithCancellation throws OperationCanceledException when Stop or the caller's
                    // token fires; these map to the catch blocks below.
                    var response = await taskCompletionSource.Task
                        .WithTimeout(Timeout)
                        .WithCancellation(StopCancellationToken)
                        .WithCancellation(cancellationToken)
                        .ConfigureAwait(false);

                    processStopWatch.Stop();
                    stopWatch.Stop();

                    Log.Trace("Message response received (RPT: {1}) : {0}", response, processStopWatch.Elapsed);

                    // Notify observers
                    await OnMessageRequestResponseProcessedAsync(message, response, stopWatch.Elapsed).ConfigureAwait(false);

                    // Observers were already notified above, so they see failed responses as well
                    // as successful ones.
                    if (response.Status != MessageResponseStatus.Ok)
                    {
                        Log.Info("Received message response with error ({0}): {1}", response, response.Status);

                        throw new ServerException(response.Status, response.Content);
                    }

                    return response;
                }
                catch (OperationCanceledException)
                {
                    // Stop is called
                    throw new SendingFailedException("Sending operation was cancelled.");
                }
                catch (TimeoutException)
                {
                    // Notify observers
                    await AsyncEventExtensions.SafeWhenInvokeAll(ResponseTimedOutAsync, message).ConfigureAwait(false);

                    // Observers hear about the timeout before the caller receives the exception.
                    throw new ResponseTimedOutException(message.ToString());
                }
                catch (ServerException)
                {
                    // Rethrown unchanged so the general catch below does not wrap the server's
                    // status into a SendingFailedException.
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Info(exception, "Failed to serialize or send message: {0}", message);

                    // Covers serializer and sender failures and anything else thrown in the block,
                    // with the original exception kept as the inner exception.
                    throw new SendingFailedException($"Failed to send message: {exception.Message}", exception);
                }
            }
            finally
            {
                // Don't expect that to happen, but for any case cleanup as much as possible 
                _tasks.TryRemove(message.Id, out var currentTask);

                // Runs on every exit path; an entry still incomplete here belongs to a failed or
                // cancelled send, so cancelling it releases any other awaiter of that source.
                if (currentTask != null && !currentTask.Task.IsCompleted)
                {
                    currentTask.TrySetCanceled();
                }
            }
        }

        /// <summary>
        /// Sends a reply without registering anything in _tasks; unlike the request overload it
        /// rethrows the original exception instead of wrapping it.
        /// </summary>
        public async Task SendAsync(TResponse message)
        {
            Requires.NotNull(message, nameof(message));

            try
            {
                var bytes = _messageSerializer.Serialize(message);
                await _sender.SendAsync(bytes).ConfigureAwait(false);

                TraceOrDebug("Message sent: {0} {1}", "Message sent: {0}", message, message.Content);

                // Notify observers
                await OnMessageSentAsync(message).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Info(exception, "Failed to send: {0}", message);
                throw;
            }
        }

        /// <summary>
        /// With trace enabled the trace format uses both arguments; otherwise the debug format only
        /// has {0}, so the content argument is ignored. For example, a message logged at debug
        /// level omits its Content.
        /// </summary>
        private void TraceOrDebug(string traceMessage, string debugMessage, params object[] arguments)
        {
            if (Log.IsTraceEnabled)
            {
                Log.Trace(traceMessage, arguments);
                return;
            }

            Log.Debug(debugMessage, arguments);
        }

        protected override async Task OnStartAsync()
        {
            Log.Debug($"Starting to receive messages.");

            // The handler is attached before receiving starts, so the first incoming message
            // already has a subscriber.
            _receiver.ReceivedAsync += OnMessageReceiverReceivedAsync;
            await _receiver.StartReceivingAsync().ConfigureAwait(false);

            Log.Debug($"Started to receive messages.");
        }

        /// <summary>
        /// Mirrors OnStartAsync in reverse order: the receiver is stopped first and the handler
        /// detached afterwards.
        /// </summary>
        protected override async Task OnStopAsync()
        {
            Log.Debug($"Stopping to receive messages.");

            // Request stop for message receiver
            await _receiver.StopReceivingAsync().ConfigureAwait(false);

            // Unsubscribe from message received event
            _receiver.ReceivedAsync -= OnMessageReceiverReceivedAsync;

            Log.Debug($"Stopped to receive messages.");
        }

        /// <summary>
        /// Virtual hooks let derived classes intercept notifications; the base versions forward to
        /// the matching events.
        /// </summary>
        protected virtual Task OnMessageReceivedAsync(Message message)
        {
            return AsyncEventExtensions.SafeWhenInvokeAll(MessageReceivedAsync, message);
        }

        protected virtual Task OnMessageSentAsync(Message message)
        {
            return AsyncEventExtensions.SafeWhenInvokeAll(MessageSentAsync, message);
        }

        protected virtual Task OnMessageRequestResponseProcessedAsync(TRequest message, TResponse response, TimeSpan duration)
        {
            return AsyncEventExtensions.SafeWhenInvokeAll(RequestResponseProcessedAsync, message, response, duration);
        }

        /// <summary>
        /// Exceptions are caught and logged here and never propagate back into the receiver, so one
        /// bad message does not stop later ones from being processed.
        /// </summary>
        private async Task OnMessageReceiverReceivedAsync(ArraySegment<byte> bytes)
        {
            try
            {
                var message = _messageSerializer.Deserialize(bytes);
                // Stamped in UTC immediately after deserialization, before any observer sees the
                // message.
                message.ReceivedDate = DateTimeOffset.UtcNow;

                TraceOrDebug("Message received: {0} {1}", "Message received: {0}", message, message.Content);

                // Notify observers
                await OnMessageReceivedAsync(message).ConfigureAwait(false);

                if (message is TResponse response)
                {
                    // Search for a registered task
                    if (_tasks.TryGetValue(message.Id, out var responseTask))
                    {
                        // Resumes the SendAsync awaiting this Id; the entry itself is removed
                        // later by that call's finally block.
                        responseTask.SetResult(response);
                    }
                    else
                    {
                        // Happens when a response arrives after its SendAsync has already
                        // finished, or when no request with this Id was ever sent.
                        Log.Warn("Failed to process response. Task not found for message: {0}", message);
                    }
                }
                else
                {
                    // A message that is neither TResponse nor TRequest fails this cast with
                    // InvalidCastException, which the catch below logs.
                    await AsyncEventExtensions.SafeWhenInvokeAll(RequestReceivedAsync, (TRequest)message).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to process message: {0}", exception.Message);
            }
        }
    }
}
