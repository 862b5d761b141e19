/*
 * Receives NSQ messages for one topic and channel by asking an nsqlookupd address where to
 * connect, and hands each message body to every subscriber of ReceivedAsync. StartReceivingAsync
 * creates one Consumer per unit of concurrency, all sharing a single MessageHandler that reads the
 * receiver's delegate field. StopReceivingAsync uses the consumers built by StartReceivingAsync,
 * so start must run first. Subscribers may be added or removed from any thread while messages
 * flow.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft;

using NsqSharp;

using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Messaging;

namespace Dralevio.Net.Messaging.Nsq
{
    public class NsqReceiver : IReceiver<ArraySegment<byte>>
    {
        /// <summary>
        /// Combined subscriber list, swapped only through the compare-exchange loops in the event
        /// accessors and read by MessageHandler for each message.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Func<ArraySegment<byte>, Task>         onReceivedAsync;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ILogger logger;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly string  nsqLookupdUrl;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly string  topic;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly string  channel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly int     concurrency;
        /// <summary>
        /// Filled by StartReceivingAsync with exactly concurrency consumers.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private          Consumer[] consumers;

        public NsqReceiver(ILogger logger, string nsqLookupdUrl, string? topic, string? channel, int concurrency = 1)
        {
            Requires.NotNullOrEmpty(nsqLookupdUrl, nameof(nsqLookupdUrl));
            Requires.NotNullOrEmpty(   topic,      nameof(topic));
            Requires.NotNullOrEmpty(   channel,    nameof(channel));
            Requires.NotNull(          logger,     nameof(logger));
            // The count of consumers to create, so it must be at least one.
            Requires.Range(            concurrency > 0, nameof(concurrency));

            this.logger        = logger;
            this.nsqLookupdUrl = nsqLookupdUrl;
            this.topic         = topic!;
            this.channel       = channel!;
            this.concurrency   = concurrency;
        }

        public event Func<ArraySegment<byte>, Task> ReceivedAsync
        {
            add
            {
                Func<ArraySegment<byte>, Task> oldHandler;
                Func<ArraySegment<byte>, Task> combinedHandler;
                // Build the new list from a snapshot and publish it only if the field still holds
                // that snapshot; if another thread changed it first, CompareExchange returns the
                // newer value and the loop retries with it, so no concurrent subscription is lost.
                Func<ArraySegment<byte>, Task> currentHandler=onReceivedAsync;

                do
                {
                    oldHandler        = currentHandler;
                    combinedHandler   = (Func<ArraySegment<byte>, Task>) Delegate.Combine(oldHandler, value);
                    currentHandler    = Interlocked.CompareExchange(ref onReceivedAsync!, combinedHandler, oldHandler);
                } while (!ReferenceEquals(currentHandler,oldHandler));
            }
            remove
            {
                Func<ArraySegment<byte>, Task> oldHandler;
                Func<ArraySegment<byte>, Task> combinedHandler;
                Func<ArraySegment<byte>, Task> currentHandler=onReceivedAsync;

                do
                {
                    oldHandler        = currentHandler;
                    // Removing a handler that is not in the list leaves it unchanged, and removing
                    // the last one leaves the field null.
                    combinedHandler   = (Func<ArraySegment<byte>, Task>) Delegate.Remove(oldHandler, value);
                    currentHandler    = Interlocked.CompareExchange(ref onReceivedAsync!, combinedHandler, oldHandler);
                } while (!ReferenceEquals(currentHandler,oldHandler));
            }
        }

        public Task StartReceivingAsync()
        {
            var nsqLogger   = new LoggerAdapter(logger);
            var handler     = new MessageHandler(this);
            var topic       = this.topic;
            var channel     = this.channel;

            // With concurrency 3 this makes three consumers on the same topic and channel, all
            // feeding the same handler.
            consumers       = Enumerable.Range(1, concurrency)
                                        .Select(_ => new Consumer(topic, channel, nsqLogger))
                                        .ToArray();

            foreach (var consumer in consumers)
            {
                // One handler thread per consumer, so parallel handling comes from the number of
                // consumers.
                consumer.AddHandler(handler, 1);
                consumer.ConnectToNsqLookupd(new [] {nsqLookupdUrl});
            }

            logger.Debug("Connected consumers. {concurrency}", concurrency);

            return Task.CompletedTask; //The act of connecting should have already triggered delivery of messages.
        }

        public Task StopReceivingAsync()
        {
            // Completes once every consumer has finished stopping.
            return Task.WhenAll(consumers.Select(x => x.StopAsync()));
        }
        
        public sealed class MessageHandler : IHandler
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly NsqReceiver  bus;

            public MessageHandler(NsqReceiver bus)
            {
                this.bus   = bus;
            }

            public void HandleMessage(IMessage message)
            {
                // Wraps the whole body array without copying it.
                var unwrappedMessage = new ArraySegment<byte>(message.Body);

                // Blocks the consumer's handler thread until all subscribers finish, so a message
                // is not done before its handlers are.
                bus.onReceivedAsync.SafeWhenInvokeAll(unwrappedMessage)
                    .Wait();
            }

            public void LogFailedMessage(IMessage message)
            {
            }
        }
    }
}
