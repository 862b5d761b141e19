/*
 * Publishes byte messages to one NSQ topic through a single producer created in the constructor.
 * Async sends share a semaphore that allows at most five publishes in flight, and the batch
 * overload starts one async send per message and completes when all finish. Close stops the
 * producer and clears it, after which async sends throw ObjectDisposedException.
 */
namespace Dralevio.Net.Messaging.Nsq
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Framework;
	using Framework.Diagnostic;
	using Framework.Net.Messaging;
	using NsqSharp;
	using Microsoft;
	using ILogger = Framework.Diagnostic.ILogger;

	public class NsqSender
		: ISender<ArraySegment<byte>>, IDisposable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ILogger logger;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string nsqdUrl;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Producer producer;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string topicName;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SemaphoreSlim maxThreadsSemaphore = new SemaphoreSlim(5, 5);

		public NsqSender(ILogger logger, string nsqdUrl, string topic)
		{
			Requires.NotNullOrEmpty(nsqdUrl, nameof(nsqdUrl));
			Requires.NotNullOrEmpty(topic, nameof(topic));
			Requires.NotNull(logger, nameof(logger));

			this.logger = logger;
			this.nsqdUrl = nsqdUrl;
			this.topicName = topic;

			this.producer = new Producer(nsqdUrl, new LoggerAdapter(this.logger));
		}

		public bool IsActive => true;

		public Task SendAsync(IEnumerable<ArraySegment<byte>> messages)
		{
			Requires.NotNull(messages, nameof(messages));

			// Task.WhenAll enumerates the lazy Select, so every send starts at once and throttling
			// happens inside each send; an empty sequence yields a completed task.
			return Task.WhenAll(messages.Select(message =>
			{
				return SendAsync(message);
			}));
		}

		public async Task SendAsync(ArraySegment<byte> message)
		{
			// Empty segments are rejected before any slot is taken.
			Assumes.True(message.Count > 0, nameof(message));

			if(this.producer == null) throw new ObjectDisposedException(nameof(NsqSender));

			await this.maxThreadsSemaphore.WaitAsync().ConfigureAwait(false);

			// make sure to release or thread queue will accumulate
			try
			{
				var bytes = message.ToArrayOriginalIfPossible();
				await this.producer.PublishAsync(this.topicName, bytes).ConfigureAwait(false);
			}
			finally
			{
				this.maxThreadsSemaphore.Release();
			}
		}

		public void Send(byte[] message)
		{
			Requires.NotNull(message, nameof(message));

			// This synchronous path does not take a semaphore slot.
			this.producer.Publish(this.topicName, message);
		}

		public void Close()
		{
			// A second Close or Dispose returns here.
			if(this.producer == null) return;

			this.producer.Stop();
			// Clearing the field is the closed state that SendAsync checks.
			this.producer = null;
			this.maxThreadsSemaphore.Dispose();
		}

		public void Dispose()
		{
			this.Close();
			GC.SuppressFinalize(this);
		}
	}
}
