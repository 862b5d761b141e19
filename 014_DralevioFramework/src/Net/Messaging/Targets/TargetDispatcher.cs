/*
 * Receives requests from a message bus, finds a handler target for each and sends back a response.
 * Starting subscribes to the bus's request event and stopping unsubscribes. Each request gets a
 * context from the context creator and is matched to a target by the selector. It is checked for a
 * missing target, busy states and age before being run on the supplied scheduler. The run
 * deserializes the first content entry, calls the target's HandleAsync dynamically, serializes the
 * result and maps exceptions to response statuses. Every response that is sent goes through
 * SendResponseAsync, which post-processes it, sends it and raises RequestAcknowledged.
 */
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net.Messaging.Targets
{
    public class TargetDispatcher<TRequest, TResponse> : 
        ProcessorWithCancellationToken
        where TRequest : MessageRequest
        where TResponse : MessageResponse
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IMessageContextCreator<TRequest, TResponse> _contextCreator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IMessageResponseFactory<TRequest, TResponse> _messageResponseFactory;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBus<TRequest, TResponse> _messageBus;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITargetSelector _targetSelector;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TaskScheduler _scheduler;

        /// <summary>
        /// Optional process-wide busy check; unlike the other dependencies it is not null-checked,
        /// and a null value simply skips that check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<bool> _targetIsBusyValidator;

        public TargetDispatcher(
            IBus<TRequest, TResponse> messageBus,
            ISecurityContext executionContext,
            ITargetSelector targetSelector,
            IMessageResponseFactory<TRequest, TResponse> messageResponseFactory,
            IMessageContextCreator<TRequest, TResponse> messageContextCreator,
            TaskScheduler workingScheduler,
            Func<bool> targetIsBusyValidator) :
            base(executionContext.LogFactory.Create($"TargetDispatcher")) 
        {
            Requires.NotNull(messageBus, nameof(messageBus));
            Requires.NotNull(targetSelector, nameof(targetSelector));
            Requires.NotNull(executionContext, nameof(executionContext));
            Requires.NotNull(workingScheduler, nameof(workingScheduler));
            Requires.NotNull(messageResponseFactory, nameof(messageResponseFactory));
            Requires.NotNull(messageContextCreator, nameof(messageContextCreator));

            _messageBus = messageBus;
            _targetSelector = targetSelector;
            ExecutionContext = executionContext;
            _scheduler = workingScheduler;
            _targetIsBusyValidator = targetIsBusyValidator;
            _messageResponseFactory = messageResponseFactory;
            _contextCreator = messageContextCreator;

            Log.Debug($"Creating target dispatcher.", ExecutionContext);
        }

        /// <summary>
        /// Raised only after a response was sent without error, with the deserialized input and the
        /// handler output; both are null for NotFound and Busy responses.
        /// </summary>
        public event Action<dynamic, dynamic> RequestAcknowledged;

        public ISecurityContext ExecutionContext { get; private set; }

        protected override Task OnStartAsync()
        {
            // Requests are handled only while this subscription exists, that is between start and
            // stop.
            _messageBus.RequestReceivedAsync += OnRequestAsync;

            Log.Trace($"Started target dispatcher.", ExecutionContext);

            return Task.CompletedTask;
        }

        protected override Task OnStopAsync()
        {
            _messageBus.RequestReceivedAsync -= OnRequestAsync;

            Log.Trace($"Stopped target dispatcher.", ExecutionContext);

            return Task.CompletedTask;
        }

        private Task OnRequestAsync(TRequest request)
        {
            // Only logs; a request created 20 seconds ago is still dispatched, since 15 seconds
            // past creation is already in the past.
            if (request.CreationDate.UtcDateTime + TimeSpan.FromSeconds(15) < DateTime.UtcNow)
            {
                Log.Debug("Request has taken to long to be dispatched. The network may be suffering high latency.", request);
            }

            var context = _contextCreator.Create(ExecutionContext, request);

            // An unknown target gets a NotFound response, with null request and response content
            // passed on to the event.
            if (!_targetSelector.TryGet(context, request, out var targetInfo))
            {
                var response = _messageResponseFactory.Create(request, MessageResponseStatus.NotFound, default, default);

                Log.Warn("Could not find target of type {type}.", request.Target);

                return SendResponseAsync(
                    context,
                    request,
                    null,
                    response,
                    null);
            }

            // The target's own busy state is checked before the optional global validator, so
            // either one can turn the request away with Busy.
            if (targetInfo.IsBusy)
            {
                var response = _messageResponseFactory.Create(request, MessageResponseStatus.Busy, default, default);

                Log.Info("{type} is busy with {concurrency}/{count} concurrent requests.", request.Target, targetInfo.Concurrency, response);

                return SendResponseAsync(
                    context,
                    request,
                    null,
                    response,
                    null);
            }

            if (_targetIsBusyValidator != default &&
                _targetIsBusyValidator.Invoke())
            {
                var response = _messageResponseFactory.Create(request, MessageResponseStatus.Busy, default, default);

                Log.Info("{type} is busy.", request.Target, response);

                return SendResponseAsync(
                    context,
                    request,
                    null,
                    response,
                    null);
            }

            // Runs after the NotFound and Busy checks, so late requests can still get those
            // responses. A request received 31 seconds ago that reaches this point is dropped
            // without any response.
            if (request.ReceivedDate.AddSeconds(30) < DateTimeOffset.UtcNow)
            {
                Log.Info("{target} gave up trying to dispatch after {receivedDate}.", request.Target, DateTimeOffset.UtcNow - request.ReceivedDate, "TIMEOUT");
                return Task.CompletedTask;
            }

            var queryType = request.Target;

            Log.Debug("Requested {type}", queryType);

            // The session is handed to the dispatch, which disposes it only after the response has
            // been sent.
            var invokeSession = targetInfo.CreateSession();

            // StartNew with an async lambda yields a Task<Task>. The returned task completes once
            // the lambda reaches its first await, so the bus event does not wait for the handler
            // to finish. CancellationToken.None keeps the work from being cancelled before it
            // starts, while StopCancellationToken is passed to the handler instead.
            return Task.Factory.StartNew(async () =>
            {
                await DispatchTargetRequestSilentAsync(
                    ExecutionContext,
                    request,
                    context,
                    targetInfo,
                    invokeSession,
                    StopCancellationToken)
                    .ConfigureAwait(false);
            },
            System.Threading.CancellationToken.None,
            TaskCreationOptions.None,
            _scheduler);
        }

        /// <summary>
        /// Turns every outcome into a response instead of throwing: success gives Ok with
        /// serialized content, and exceptions give DisconnectRequired or Error.
        /// </summary>
        private async Task DispatchTargetRequestSilentAsync(
            ISecurityContext executionContext,
            TRequest request,
            MessageContext context,
            TargetInfo targetInfo,
            IDisposable targetSession,
            System.Threading.CancellationToken stopCancellationToken)
        {
            // Declared outside the try so whatever was produced before a failure still reaches
            // SendResponseAsync. If deserialization throws, input stays null.
            dynamic input = null;
            object output = null;
            TResponse response;

            try
            {
                Log.Trace("Processing message content for {target}: {content}", request.Target, request.Content);

                // Only the first content entry is used; an empty Contents makes First throw, which
                // ends up as an Error response.
                input = targetInfo.Deserializer(request.Contents.First());

                // Bound at run time, so the target only needs a HandleAsync accepting these four
                // arguments. A missing or mismatched method throws at this point and yields an
                // Error response.
                output = await ((dynamic)targetInfo.Target).HandleAsync(executionContext, context, input, stopCancellationToken).ConfigureAwait(false);

                var responseContent = targetInfo.Serializer(output);

                response = _messageResponseFactory.Create(request, MessageResponseStatus.Ok, responseContent, default);

                Log.Debug("{target} dispatched {request} - concurrency: {concurrency}", response.Target, response, targetInfo.Concurrency);
            }
            catch (NotConnectedException nce)
            {
                // Both connection exceptions map to DisconnectRequired; these catches must stay
                // ahead of the general Exception catch or they would never be reached.
                Log.Info(nce, "Responding with disconnect to {target} ({message})", request.Target, nce.Message);

                response = _messageResponseFactory.Create(request, MessageResponseStatus.DisconnectRequired, default, nce);
            }
            catch (DisconnectRequiredException dee)
            {
                Log.Info(dee, "Responding with disconnect to {target} ({message})", request.Target, dee.Message);

                response = _messageResponseFactory.Create(request, MessageResponseStatus.DisconnectRequired, default, dee);
            }
            catch (Exception e)
            {
                Log.Info(e, "Responding with error to {target} ({message})", request.Target, e.Message);

                response = _messageResponseFactory.Create(request, MessageResponseStatus.Error, default, e);
            }

            // Sent for every outcome of the try block, including errors.
            await SendResponseAsync(
                context,
                request,
                input,
                response,
                output)
                .ConfigureAwait(false);

            // Reached even when sending fails, because SendResponseAsync catches its own
            // exceptions.
            targetSession.SafeDispose();
        }

        private async Task SendResponseAsync(MessageContext requestContext,
            TRequest request,
            dynamic requestContent,
            TResponse response,
            object responseContent)
        {
            // Post-processing, sending and the event handlers share one catch. A failure in any of
            // them is only logged, and when sending fails RequestAcknowledged is not raised.
            try
            {
                _contextCreator.PostProcessResponse(ExecutionContext, requestContext, response);

                await _messageBus.SendAsync(response).ConfigureAwait(false);

                RequestAcknowledged?.Invoke(requestContent, responseContent);
            }
            catch (Exception e)
            {
                Log.Info(e, "Could not send encrypted response to {target} ({message}).", request.Target, e.Message);
            }
        }

        /// <summary>
        /// Describes the dispatcher by its execution context.
        /// </summary>
        public override string ToString() => ExecutionContext.ToString();
    }
}
