/*
 * Runs a background loop that moves data from registered sources onto a message bus and passes the
 * replies back to those sources. Subclasses decide how a source's data becomes a request body,
 * where the request is addressed, and how a deserialized reply becomes a result. The base class
 * does the serializing, sending and deserializing. OnStartAsync starts the loop on the given
 * scheduler, and each pass takes the first unblocked source that has data. Outcomes go back to the
 * source and, in most cases, to the DataSourceProcessedAsync subscribers, usually followed by a
 * pause chosen by the sending policy.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks.Dataflow;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Processing;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net.DataSources
{
    /// <summary>
    /// Represents a base abstract manager that mediates between multiple data procucers and consumesr
    /// by transforming data between respective bus envelops and classes.
    /// </summary>
    /// <typeparam name="TData">The type of produced data container for this processor.</typeparam>
    /// <typeparam name="TResult">The type of received result from a consumer for this processor.</typeparam>
    public abstract class DataSourceProcessor<TData, TResult> : ProcessorWithCancellationToken, IDataSourceRegistry<TData, TResult>, IEnumerable<IDataSource<TData, TResult>>
    {
        /// <summary>
        /// Holds every registered source. It also tracks which sources are blocked and when the
        /// next change is due, and it notifies the monitor loop of changes.
        /// </summary>
        private readonly DataSourceCollection<TData, TResult> _sources = new DataSourceCollection<TData, TResult>();
        private readonly IDataSourceMessageBus _bus;
        private readonly ISendingPolicy _sendingPolicy;
        private readonly ITextSerializer _dataSerializer;
        /// <summary>
        /// Static, so one counter is shared by all instances of the same closed generic type. It is
        /// incremented atomically and wraps to int.MinValue after int.MaxValue.
        /// </summary>
        private static int PacketCounter = 0;
        /// <summary>
        /// The running monitor task stored by OnStartAsync. OnStopAsync hands it to the caller and
        /// clears it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Task _sourcesMonitor;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TaskScheduler _scheduler;
        /// <summary>
        /// Multicast delegate behind DataSourceProcessedAsync. It is null when nobody subscribed
        /// and is only swapped through Interlocked.CompareExchange.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Func<DataSourceProcessedEventArgs, Task> _dataSourceProcessedAsyncObservers;

        /// <summary>
        /// Gets invoked when data from an <see cref="IDataSource"/> has been processed.
        /// </summary>
        public event Func<DataSourceProcessedEventArgs, Task> DataSourceProcessedAsync
        {
            // Lock-free subscription: the combined delegate is built from a snapshot and published
            // only if the field still holds that snapshot, otherwise the loop retries with the
            // newer value, so concurrent adds never lose a handler.
            add
            {
                Func<DataSourceProcessedEventArgs, Task> initial;
                var current = _dataSourceProcessedAsyncObservers;
                do
                {
                    initial = current;
                    var updated = (Func<DataSourceProcessedEventArgs, Task>)Delegate.Combine(initial, value);
                    current = Interlocked.CompareExchange(ref _dataSourceProcessedAsyncObservers, updated, initial);
                } while (current != initial);
            }
            // Same compare-and-swap retry as add. Removing a handler that is not subscribed leaves
            // the delegate unchanged.
            remove
            {
                Func<DataSourceProcessedEventArgs, Task> initial;
                var current = _dataSourceProcessedAsyncObservers;
                do
                {
                    initial = current;
                    var updated = (Func<DataSourceProcessedEventArgs, Task>)Delegate.Remove(initial, value);
                    current = Interlocked.CompareExchange(ref _dataSourceProcessedAsyncObservers, updated, initial);
                } while (current != initial);
            }
        }

        /// <summary>
        /// The returned object is serialized with the data serializer in MakeMessage to become the
        /// request body.
        /// </summary>
        protected abstract object TransformToMessageRequestContentObject(IDataSource<TData, TResult> source, TData sourceData);

        /// <summary>
        /// Type passed to the serializer when deserializing the body of the first content in a
        /// reply.
        /// </summary>
        protected abstract Type GetMessageResponseContentType(IDataSource<TData, TResult> source);

        /// <summary>
        /// Receives the deserialized reply body, or null when the body was null. Returning true
        /// sends dataResult to the source and the success delay follows. Returning false sends ex
        /// to DataProcessingFailed and the failure delay follows.
        /// </summary>
        protected abstract bool TryTransformToDataResultObject(IDataSource<TData, TResult> source, object result, out TargetException ex, out TResult dataResult);

        /// <summary>
        /// Becomes the request's target. SendAsync uses it again in TargetException and in the
        /// policy's OnServerError call.
        /// </summary>
        protected abstract string GetMessageTarget(IDataSource<TData, TResult> source);

        /// <summary>
        /// Passed as the source argument of the MessageRequest built in MakeMessage.
        /// </summary>
        protected abstract string GetMessageAddress(IDataSource<TData, TResult> source);

        /// <summary>
        /// Passed as the parameter argument of the MessageRequest for this data.
        /// </summary>
        protected abstract string GetMessageHint(TData data);

        /// <summary>
        /// Creates an instance of the <see cref="DataSourceProcessor{TData,TResult}"/>.
        /// </summary>
        /// <param name="logFacility">The facility for log.</param>
        /// <param name="loggerFactory">The <see cref="ILogger"/> factory to write logs from this manager.</param>
        /// <param name="bus">The bus to send data from producer sources to a consumer target.</param>
        /// <param name="dataSerializer">The seraizlier for data sources.</param>
        /// <param name="sendingPolicy">The sending policy to calculate the delay before the next sending attempt.</param>
        /// <param name="scheduler">The scheduler to run the message source controlling operation.</param>
        protected DataSourceProcessor(string logFacility, ILoggerFactory loggerFactory, IDataSourceMessageBus bus, ITextSerializer dataSerializer, ISendingPolicy sendingPolicy, TaskScheduler scheduler)
            : this(loggerFactory.Create(logFacility), bus, dataSerializer, sendingPolicy, scheduler)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="DataSourceProcessor{TData,TResult}"/>.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> to write logs from this manager.</param>
        /// <param name="bus">The bus to send data from producer sources to a consumer target.</param>
        /// <param name="dataSerializer">The seraizlier for data sources.</param>
        /// <param name="sendingPolicy">The sending policy to calculate the delay before the next sending attempt.</param>
        /// <param name="scheduler">The scheduler to run the message source controlling operation.</param>
        protected DataSourceProcessor(ILogger logger, IDataSourceMessageBus bus, ITextSerializer dataSerializer, ISendingPolicy sendingPolicy, TaskScheduler scheduler)
            : base(logger)
        {
            // Requires.NotNull throws ArgumentNullException, so a processor is never built with a
            // missing dependency.
            Requires.NotNull(bus, nameof(bus));
            Requires.NotNull(dataSerializer, nameof(dataSerializer));
            Requires.NotNull(sendingPolicy, nameof(sendingPolicy));
            Requires.NotNull(logger, nameof(logger));
            Requires.NotNull(scheduler, nameof(scheduler));

            _dataSerializer = dataSerializer;
            _bus = bus;
            _sendingPolicy = sendingPolicy;
            _scheduler = scheduler;
        }

        /// <inheritdoc cref="IDataSourceRegistry{TData, TResult}"/>
        public void Register(IDataSource<TData, TResult> packetSource)
        {
            // The null check comes before Add, so a null source never reaches the collection or
            // the monitor loop.
            Requires.NotNull(packetSource, nameof(packetSource));
            Requires.Argument(packetSource != null, nameof(packetSource), "Cannot be null.");
            _sources.Add(packetSource);
        }

        /// <summary>
        /// StartNew with a Func&lt;Task&gt; yields a Task&lt;Task&gt;. Awaiting it returns the
        /// inner task, so _sourcesMonitor holds the running loop, not just the launch.
        /// StopCancellationToken both cancels the launch and ends the loop.
        /// </summary>
        protected override async Task OnStartAsync()
        {
            _sourcesMonitor = await Task.Factory
                .StartNew(MonitorAsync, StopCancellationToken,
                    TaskCreationOptions.DenyChildAttach,
                    _scheduler)
                .ConfigureAwait(false);

            Log.Debug("Source monitor has been run");
        }

        /// <summary>
        /// Returns the monitor task so the caller can await the loop's exit. After a stop without a
        /// start, or a second stop, it returns null.
        /// </summary>
        protected override Task OnStopAsync()
        {
            Log.Debug("Source monitor has been cancelled");

            var monitor = _sourcesMonitor;
            _sourcesMonitor = null;
            return monitor;
        }

        /// <summary>
        /// The base close runs first, and only after it finishes does SafeDispose run on the source
        /// collection.
        /// </summary>
        public override async Task CloseAsync()
        {
            await base.CloseAsync().ConfigureAwait(false);
            _sources.SafeDispose();
        }

        /// <summary>
        /// Adapts the loop to the parameterless Func&lt;Task&gt; that StartNew expects, reading the
        /// stop token at launch.
        /// </summary>
        private Task MonitorAsync()
        {
            return MonitorDataSourcesAsync(StopCancellationToken);
        }

        /// <summary>
        /// Each pass does one of four things: sleep while the bus is inactive, wait for a change
        /// when no source is ready, skip a source whose read yields nothing, or run a full
        /// send-and-reply cycle for one source.
        /// </summary>
        private async Task MonitorDataSourcesAsync(CancellationToken token)
        {
            const int minDelayInMs = 200;
            // Capacity 1 makes Post decline when a wake-up is already pending, so a burst of
            // changes collapses into a single signal for WaitForChangesAsync.
            var dataFlow = new BufferBlock<IDataSource>(new DataflowBlockOptions { BoundedCapacity = 1 });
            Action<IDataSource> onChanged = x =>
            {
                Log.Trace("A channel {Channel} has been changed", x);
                dataFlow.Post(x);
            };
            // Registered before the loop and unregistered after it, so changes made while the loop
            // runs can wake it.
            _sources.RegisterChangesListener(onChanged);
            var delayTime = TimeSpan.FromMilliseconds(minDelayInMs);
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (_bus.IsActive)
                    {
                        // Resets the inactive-bus backoff whenever the bus is active again.
                        delayTime = TimeSpan.FromMilliseconds(minDelayInMs);
                        var source = GetRelevantSource();
                        if (source == null)
                        {
                            // Returns on a change signal, on the collection's next change time (at
                            // most one hour), or on cancellation. The loop then looks for a source
                            // again.
                            await WaitForChangesAsync(dataFlow, token).ConfigureAwait(false);
                            continue;
                        }

                        TData dataObject;
                        try
                        {
                            // A false result moves straight to the next pass with no delay and no
                            // report.
                            if (!source.TryGetData(out dataObject))
                                continue;
                        }
                        catch (Exception ex)
                        {
                            Log.Info(ex, "Failed to retrieve data due to {Details} for the data source {@DataSource}", ex.Message, source.Name);
                            // A failed read is reported to the source as a ProcessingError but not
                            // to the event subscribers, and no policy delay follows.
                            source.DataProcessingFailed(new TargetException(source.Target, ex.Message, (int)MessageResponseStatus.ProcessingError));
                            continue;
                        }

                        var messageContentObj = TransformToMessageRequestContentObject(source, dataObject);
                        // A new request with a fresh packet id is built for every send.
                        var message = MakeMessage(GetMessageAddress(source), GetMessageTarget(source), GetMessageHint(dataObject), messageContentObj); //each time we create a new message because it's "disposable"
                        Log.Debug("Sending a new message data, {Message}", source);
                        // Null means SendAsync already handled a failure, including reporting,
                        // blocking or delaying, so the loop just moves on.
                        var reportedMessage = await SendAsync(token, source, message).ConfigureAwait(false);
                        if (reportedMessage == null || !reportedMessage.Contents.Any())
                        {
                            if (reportedMessage != null)
                                Log.Debug("The response message {@Message} is empty", reportedMessage);
                            continue;
                        }

                        try
                        {
                            var dataType = GetMessageResponseContentType(source);
                            var messageContent = reportedMessage.Contents.First();
                            // A null body skips deserialization, and null is passed to
                            // TryTransformToDataResultObject.
                            var dataResultObj = messageContent.Body != null ? _dataSerializer.Deserialize(messageContent.Body, dataType) : messageContent.Body;
                            if (TryTransformToDataResultObject(source, dataResultObj, out var ex, out var dataResult))
                            {
                                source.DataProcessed(dataResult);
                                // The source is told first, then all event subscribers are
                                // awaited, then the loop pauses for the policy's success delay
                                // before picking the next source.
                                await AsyncEventExtensions.SafeWhenInvokeAll(_dataSourceProcessedAsyncObservers,
                                    new DataSourceProcessedEventArgs(source, dataResult)).ConfigureAwait(false);
                                await SafeDelayAsync(_sendingPolicy.SendingSucceed(), token).ConfigureAwait(false);
                            }
                            else
                            {
                                source.DataProcessingFailed(ex);
                                await AsyncEventExtensions.SafeWhenInvokeAll(_dataSourceProcessedAsyncObservers,
                                    new DataSourceProcessedEventArgs(source, ex)).ConfigureAwait(false);
                                await SafeDelayAsync(_sendingPolicy.DataSourceProcessingFailed(ex), token).ConfigureAwait(false);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Catches failures from deserializing, transforming or notifying.
                            // These are logged and followed by the failure delay, but the source
                            // itself is not told.
                            Log.Error(exception, "Failed to process a data source. {Details}", exception.Message);
                            await SafeDelayAsync(_sendingPolicy.DataSourceProcessingFailed(exception), token).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // While the bus is inactive the pause grows by 20 ms per pass: 200, 220, …
                        // up to 1000 ms. At 1000 ms TotalSeconds is no longer below 1, so it stays
                        // there.
                        await SafeDelayAsync(delayTime, token).ConfigureAwait(false);
                        if (delayTime.TotalSeconds < 1)
                            delayTime = delayTime.Add(TimeSpan.FromMilliseconds(20));
                    }
                }
                catch (Exception exception)
                {
                    // Anything that escapes the inner handling, such as a failing transform, a
                    // failing serialize or a bus state check that throws, is logged and followed
                    // by the policy's failure delay, so the loop keeps running.
                    Log.Error(exception, "Failed to process a data source. {Details}", exception.Message);
                    await SafeDelayAsync(_sendingPolicy.DataSourceProcessingFailed(exception), token).ConfigureAwait(false);
                }
            }

            Log.Debug("Source monitor has been stopped");
            // Runs once the stop token is cancelled and the loop has exited.
            _sources.UnregisterChangesListener(onChanged);
        }

        /// <summary>
        /// The source and target strings are the address and target from the subclass hooks, and
        /// the parameter is the hint.
        /// </summary>
        private MessageRequest MakeMessage(string source, string target, string parameter, object messageContentObj)
        {
            var bytes = _dataSerializer.Serialize(messageContentObj);
            // Each request gets the next value of the shared packet counter as its id.
            return new MessageRequest(NextPacketId(), parameter, source, target, bytes);
        }

        private static int NextPacketId()
        {
            return Interlocked.Increment(ref PacketCounter);
        }

        private IDataSource<TData, TResult> GetRelevantSource()
        {
            // Returns null when no source is unblocked, or when none of the unblocked ones has
            // data. The loop then waits for changes.
            return TryGetUnblockedSources(out var targets) ? targets.FirstOrDefault(x => x.HasData) : null;
        }

        private bool TryGetUnblockedSources(out IEnumerable<IDataSource<TData, TResult>> targets)
        {
            // Any() may enumerate the result, and FirstOrDefault in GetRelevantSource enumerates
            // it again.
            targets = _sources.GetUnblocked();
            return targets.Any();
        }

        /// <summary>
        /// Converts every failure into reports to the source and the subscribers plus a
        /// policy-driven pause or block, then returns null. Only a successful bus call yields a
        /// response.
        /// </summary>
        private async Task<MessageResponse> SendAsync(CancellationToken token, IDataSource<TData, TResult> source, MessageRequest message)
        {
            var target = message.Target;
            var targetName = source.Target;
            var sourceName = source.Name;
            try
            {
                // The processor's stop token, not the token argument, cancels the bus call.
                return await _bus.SendAsync(message, StopCancellationToken).ConfigureAwait(false);
            }
            catch (ServerException ex)
            {
                // A busy server counts as a sending failure for the source. Any other server
                // status counts as a processing failure with the ProcessingError code.
                if (ex.Status == MessageResponseStatus.Busy)
                {
                    var sendingFailed = new SendingFailedException(targetName, ex.Message, ex);
                    source.DataSendingFailed(sendingFailed);
                    await AsyncEventExtensions.SafeWhenInvokeAll(_dataSourceProcessedAsyncObservers,
                        new DataSourceProcessedEventArgs(source, (object)sendingFailed)).ConfigureAwait(false);
                }
                else
                {
                    var processingFailed = new TargetException(target, ex.Message, (int)MessageResponseStatus.ProcessingError, ex);
                    source.DataProcessingFailed(processingFailed);
                    await AsyncEventExtensions.SafeWhenInvokeAll(_dataSourceProcessedAsyncObservers,
                        new DataSourceProcessedEventArgs(source, (object)processingFailed)).ConfigureAwait(false);
                }

                var delay = _sendingPolicy.OnServerError(ex, message.Target);
                // NotFound and Busy block only this source for the policy delay, so the loop can
                // serve other sources at once. Other statuses make the whole loop wait out the
                // delay.
                if (ex.Status == MessageResponseStatus.NotFound || ex.Status == MessageResponseStatus.Busy)
                {
                    Log.Info(ex, "Couldn't send due to {Details}, data: {Source}, name: {Target} - further attempts in {Delay}", ex.Message, sourceName, targetName, delay);
                    _sources.TryBlockSource(source, delay);
                }
                else
                {
                    Log.Info(ex, "Failed to send or process due to {Details}, data: {Source}, name: {Target} - next attempt after {Delay}", ex.Message, sourceName, targetName, delay);
                    await SafeDelayAsync(delay, token).ConfigureAwait(false);
                }
            }
            catch (MessageBusException ex)
            {
                // Bus-level failures are sending failures, and the policy's SendingFailed delay
                // pauses the whole loop.
                var sendingFailed = new SendingFailedException(targetName, ex.Message, ex);
                source.DataSendingFailed(sendingFailed);
                await AsyncEventExtensions.SafeWhenInvokeAll(_dataSourceProcessedAsyncObservers,
                    new DataSourceProcessedEventArgs(source, sendingFailed)).ConfigureAwait(false);

                var delay = _sendingPolicy.SendingFailed(sendingFailed);
                Log.Info("Failed to send due to {Details}, data: {Source}, name: {Target} - next attempt in {Delay}", ex.Message, sourceName, targetName, delay);
                await SafeDelayAsync(delay, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any other exception is treated like a bus failure: it is reported as a sending
                // failure and followed by a loop-wide pause.
                var sendingFailed = new SendingFailedException(targetName, ex.Message, ex);
                source.DataSendingFailed(sendingFailed);
                await AsyncEventExtensions.SafeWhenInvokeAll(_dataSourceProcessedAsyncObservers,
                    new DataSourceProcessedEventArgs(source, sendingFailed)).ConfigureAwait(false);

                var delay = _sendingPolicy.SendingFailed(sendingFailed);
                Log.Info(ex, "Failed to send or process due to {Details}, data: {Source}, name: {Target}, target: {Target} - next attempt in {Delay}", ex.Message, sourceName, targetName, message.Target, delay);
                await SafeDelayAsync(delay, token).ConfigureAwait(false);
            }

            return null;
        }

        private async Task WaitForChangesAsync(IReceivableSourceBlock<IDataSource> dataFlow, CancellationToken token)
        {
            var nextChange = _sources.GetNextChangeTime();
            var maximumDelayTime = TimeSpan.FromHours(1);
            // Caps the wait at one hour. For example, a next change due in three hours still
            // re-checks the sources after one hour.
            var delayTime = nextChange > maximumDelayTime ? maximumDelayTime : nextChange;
            try
            {
                Log.Trace("Wainting for the next source - in {Time}", delayTime);
                // Completes early when onChanged posts a source. The received item is discarded
                // because the loop re-queries the collection anyway.
                await dataFlow.ReceiveAsync(delayTime, token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Cancellation ends the wait quietly, and the loop's token check then stops the
                // monitor.
                Log.Trace("Stop waiting for a data source due to the monitor cancellation");
            }
            catch (TimeoutException)
            {
                // Timeout is the normal way to wake up when the next change time is reached
                // without any signal.
                Log.Trace("The time to wait for data sonrces has been expired - {Time}", delayTime);
            }
            catch (Exception ex)
            {
                // Other errors are only logged, and the loop tries again on its next pass.
                Log.Error("Failed to wait for a data source. {Details}", ex.Message);
            }
        }

        /// <inheritdoc cref="IEnumerable"/>
        public IEnumerator<IDataSource<TData, TResult>> GetEnumerator()
        {
            // Enumerates the registered sources straight from the collection, including blocked
            // ones.
            return _sources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one.
            return GetEnumerator();
        }
    }
}
