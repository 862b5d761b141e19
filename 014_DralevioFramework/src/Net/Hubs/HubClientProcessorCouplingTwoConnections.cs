/*
 * Relays binary messages between two hub connections: bytes received on the client connection are
 * sent on the server connection, and bytes received on the server connection are sent on the
 * client connection, with a session check after each forward. OnStartAsync subscribes the handlers
 * and starts both connections, OnStopAsync unwinds them, and CloseAsync closes the server
 * connection, the hub client and the client connection in that order. Closing of the server
 * connection or hub client, or a failed session check, raises FailedAsync to subscribers. A static
 * counter tracks live instances, raised in the constructor and lowered in CloseAsync.
 */
namespace Dralevio.Framework.Net.Hubs
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;
	using Framework.Net.Security;
	using Framework.Processing;

	public class HubClientProcessorCouplingTwoConnections : ProcessorWithCancellationToken, IHubClientProcessor<IHubClient>
	{
		/// <summary>
		/// Shared by all instances and changed only through Interlocked, so concurrent
		/// constructions and closes do not lose counts.
		/// </summary>
		public static int processorCount = 0;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IHubClient hubClient;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IHubConnection clientConnection;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IHubConnection serverConnection;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Func<IHubClientProcessor<IHubClient>, Task> failedAsync;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ISecurityContext executionContext;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isShuttingDown;

		public HubClientProcessorCouplingTwoConnections(ISecurityContext context, IHubClient hubClient, IHubConnection clientConnection, IHubConnection serverConnection) : base(context.LogFactory.Create("HubClientProcessorCouplingTwoConnections"))
		{
			executionContext = context;
			this.hubClient = hubClient;
			this.clientConnection = clientConnection;
			this.serverConnection = serverConnection;

			Interlocked.Increment(ref processorCount);

			Log.Info("{counter}", processorCount);
		}

		/// <summary>
		/// Lock-free subscription: each accessor builds a new combined or reduced delegate and
		/// publishes it with CompareExchange only if the field still holds the value it started
		/// from, retrying with the newer value otherwise, so concurrent add and remove calls cannot
		/// overwrite each other.
		/// </summary>
		public event Func<IHubClientProcessor<IHubClient>, Task> FailedAsync
		{
			add
			{
				Func<IHubClientProcessor<IHubClient>, Task> initial;
				Func<IHubClientProcessor<IHubClient>, Task> current = failedAsync;
				do
				{
					initial = current;
					Func<IHubClientProcessor<IHubClient>, Task> updated = (Func<IHubClientProcessor<IHubClient>, Task>)Delegate.Combine(initial, value);
					current = Interlocked.CompareExchange(ref failedAsync, updated, initial);
				}
				while (current != initial);
			}
			remove
			{
				Func<IHubClientProcessor<IHubClient>, Task> initial;
				Func<IHubClientProcessor<IHubClient>, Task> current = failedAsync;
				do
				{
					initial = current;
					Func<IHubClientProcessor<IHubClient>, Task> updated = (Func<IHubClientProcessor<IHubClient>, Task>)Delegate.Remove(initial, value);
					current = Interlocked.CompareExchange(ref failedAsync, updated, initial);
				}
				while (current != initial);
			}
		}

		public ISecurityContext ExecutionContext => executionContext;

		public bool IsShuttingDown => isShuttingDown;

		private void SetShuttingDown(bool newValue)
		{
			isShuttingDown = newValue;
		}

		/// <summary>
		/// Only sets the flag read by IsShuttingDown; nothing else in this class acts on it.
		/// </summary>
		public void PrepareToShutDown()
		{
			SetShuttingDown(true);
		}
		
		protected override async Task OnStartAsync()
		{
			Log.Debug("Setting up handlers");

			this.clientConnection.BinaryMessageReceivedAsync += Client_BinaryMessageReceivedAsync;
			this.hubClient.ConnectionClosedAsync += HubClient_ConnectionClosedAsync;

			this.serverConnection.BinaryMessageReceivedAsync += Connection_BinaryMessageReceivedAsync;
			this.serverConnection.ClosedAsync += Client_ClosedAsync;

			// Each connection starts sending before the opposite connection starts receiving, so
			// anything received can be forwarded at once.
			await serverConnection.StartSendingAsync();
			await clientConnection.StartReceivingAsync();

			await clientConnection.StartSendingAsync();
			await serverConnection.StartReceivingAsync();

			Log.Debug("Handlers set");
		}

		protected override async Task OnStopAsync()
		{
			Log.Debug("Unsetting handlers");

			this.serverConnection.ClosedAsync -= Client_ClosedAsync;
			this.hubClient.ConnectionClosedAsync -= HubClient_ConnectionClosedAsync;

			// Both receive sides stop before either send side, and the message handlers are
			// detached only after that.
			await serverConnection.StopReceivingAsync();
			await clientConnection.StopReceivingAsync();

			await clientConnection.StopSendingAsync();
			await serverConnection.StopSendingAsync();

			this.clientConnection.BinaryMessageReceivedAsync -= Client_BinaryMessageReceivedAsync;
			this.serverConnection.BinaryMessageReceivedAsync -= Connection_BinaryMessageReceivedAsync;

			Log.Debug("Handlers unsetted");
		}

		public override async Task CloseAsync()
		{
			Log.Trace("closing");

			await base.CloseAsync();

			// Runs after the base close; the logged value is the count of instances still open.
			var index = Interlocked.Decrement(ref processorCount);

			Log.Info("{counter}", index);

			await serverConnection.CloseAsync();

			await hubClient.CloseAsync();

			await clientConnection.CloseAsync();

			Log.Trace("closed");
		}

		public override string ToString()
		{
			return string.Format("HubClientProcessorCouplingTwoConnections {0}", ExecutionContext);
		}
		
		/// <summary>
		/// Forwards client data to the server connection. Errors are caught and logged with the
		/// elapsed time, and the stopwatch is stopped there so the finally block logs "Sent" only
		/// when no exception occurred.
		/// </summary>
		private async Task Client_BinaryMessageReceivedAsync(BinaryMessageReceivedEventArgs e)
		{
			ArraySegment<byte> data = e.Data;

			Log.Trace("Redirecting message");

			var stopwatch = Stopwatch.StartNew();

			try
			{
				if (Log.IsTraceEnabled)
				{
					var hexData = ByteArrayToString(data);
					Log.Trace("Redirecting {data} ", hexData);
				}

				await this.serverConnection.SendAsync(data).ConfigureAwait(false);

				// A false result starts failure handling in the background; the data has already
				// been sent by then.
				if (!await this.ValidateSessionAsync())
				{
					await FireFailAsync();
				}
			}
			catch (Exception ex)
			{
				stopwatch.Stop();
				Log.Info(ex, "Error sending data {elapsed}", stopwatch.Elapsed);
			}
			finally
			{
				if (stopwatch.IsRunning)
				{
					Log.Trace("Sent {elapsed}", stopwatch.Elapsed);
				}
			}
		}

		/// <summary>
		/// Forwards server data to the client connection. Unlike the client handler it has no
		/// try/catch, so exceptions from SendAsync or the session check reach the code that raised
		/// the event.
		/// </summary>
		private async Task Connection_BinaryMessageReceivedAsync(BinaryMessageReceivedEventArgs e)
		{
			ArraySegment<byte> data = e.Data;

			if (Log.IsTraceEnabled)
			{
				var hexData = ByteArrayToString(data);
				Log.Trace("<= {data}", hexData);
			}
			
			await this.clientConnection.SendAsync(data);

			if (!await this.ValidateSessionAsync())
			{
				await FireFailAsync();
			}
		}

		/// <summary>
		/// Raised by the hub client; passes this processor to every FailedAsync subscriber.
		/// </summary>
		private Task HubClient_ConnectionClosedAsync(IHubClient client)
		{
			Log.Info("on ConnectionClosed");

			return this.failedAsync.SafeWhenInvokeAll<IHubClientProcessor<IHubClient>>(this);
		}

		private Task Connection_ClosedAsync(ClosedEventArgs e)
		{
			Log.Info("on ConnectionClosed, {reason}", e.Reason);

			return this.failedAsync.SafeWhenInvokeAll<IHubClientProcessor<IHubClient>>(this);
		}

		/// <summary>
		/// Subscribed to the server connection's ClosedAsync in OnStartAsync; passes this processor
		/// to every FailedAsync subscriber.
		/// </summary>
		private Task Client_ClosedAsync(ClosedEventArgs e)
		{
			Log.Info("on ClientClosed, {reason}", e.Reason);

			return this.failedAsync.SafeWhenInvokeAll<IHubClientProcessor<IHubClient>>(this);
		}

		/// <summary>
		/// Each entry packs the two uppercase hex characters of its byte, first in the low 16 bits
		/// and second in the high 16 bits; for 0x1F the string is "1F", giving '1' (0x31) low and
		/// 'F' (0x46) high, so 0x00460031.
		/// </summary>
		private static uint[] createLookup()
		{
			var lookup32 = new uint[256];

			for (int i = 0; i < 256; i++)
			{
				string s = i.ToString("X2");

				lookup32[i] = s[0] + ((uint)s[1] << 16);
			}

			return lookup32;
		}

		private static readonly uint[] lookup32 = createLookup();

		private object ByteArrayToString(ArraySegment<byte> ba)
		{
			return ByteArrayToString(ba.Array, ba.Offset, ba.Count);
		}

		/// <summary>
		/// Reads len bytes from start and writes two characters per byte by splitting the table
		/// entry into its halves; start 2 and len 3 give a six-character string from ba[2] to
		/// ba[4].
		/// </summary>
		private static string ByteArrayToString(byte[] ba, int start, int len)
		{
			if (ba == null)
			{
				throw new ArgumentNullException(nameof(ba));
			}
			if (start < 0 || start + len > ba.Length || len < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(start));
			}

			uint[] lookup32 = HubClientProcessorCouplingTwoConnections.lookup32;
			var result = new char[len * 2];

			for (int i = start; i < start + len; i++)
			{
				var val = lookup32[ba[i]];
				result[2 * (i - start)] = (char)val;
				result[2 * (i - start) + 1] = (char)(val >> 16);
			}

			return new string(result);
		}

		/// <summary>
		/// The default always succeeds; an override returning false makes every forward after it
		/// raise failure handling.
		/// </summary>
		protected virtual Task<bool> ValidateSessionAsync()
		{
			return Task.FromResult(true);
		}

		/// <summary>
		/// Starts the failure work on the default scheduler without awaiting it, so the calling
		/// message handler returns at once instead of waiting for receiving to stop.
		/// </summary>
		private Task FireFailAsync()
		{
			Task.Factory.StartNew(FireFailAsyncInternalAsync, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

			return Task.CompletedTask;
		}

		/// <summary>
		/// The finally block notifies subscribers even when stopping either connection throws.
		/// </summary>
		private async Task FireFailAsyncInternalAsync()
		{
			try
			{
				await clientConnection.StopReceivingAsync();

				await serverConnection.StopReceivingAsync();
			}
			finally
			{
				await this.failedAsync.SafeWhenInvokeAll<IHubClientProcessor<IHubClient>>(this);
			}
		}
	}
}
