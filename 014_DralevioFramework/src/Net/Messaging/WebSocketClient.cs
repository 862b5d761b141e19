/*
 * Keeps a reconnecting WebSocket client connection that sends and receives binary messages as byte
 * segments. Starting the processor launches a background loop that connects with a 20-second
 * timeout, raises Connected, then receives until the socket closes, fails or a reconnect is
 * flagged. After each session it asks the reconnect policy for a delay and tries again until
 * stopped. Received fragments are gathered in pooled arrays, joined into one buffer per complete
 * message and passed to ReceivedAsync handlers, while sends are serialized by a one-slot semaphore
 * and abort the socket when they exceed the timeout.
 */
namespace Dralevio.Framework.Net.Messaging
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.WebSockets;
	using System.Threading;
	using System.Threading.Tasks;
	using Microsoft;
	using Dralevio.Framework.Buffers;
	using Dralevio.Framework.Diagnostic;
	using Dralevio.Framework.Processing;

	public class WebSocketClient
		: ProcessorWithCancellationToken
		, ISender<ArraySegment<byte>>
		, IReceiver<ArraySegment<byte>>
	{
		/// <summary>
		/// Length requested for each array rented per ReceiveAsync call; a longer message arrives
		/// across several such segments.
		/// </summary>
		protected const int BufferSegmentSize = 4096;

		/// <summary>
		/// Used both as the connect timeout and as the limit for waiting on and completing one
		/// send.
		/// </summary>
		private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(20);
		/// <summary>
		/// Shared by all instances and incremented once per RunAsync call, not per attempt, so
		/// every reconnect within one run logs the same Number.
		/// </summary>
		private static int connectionNumber = 0;

		private readonly Uri connectionUri;
		private readonly IReconnectPolicy reconnectPolicy;

		/// <summary>
		/// A new socket is created for each attempt and set to null after each session; SendAsync
		/// copies it to a local so it keeps using one instance.
		/// </summary>
		private ClientWebSocket clientWebSocket;
		private readonly ICredentials connectionCredentials;
		private Task runTask;
		private readonly IArrayPool<byte> arrayPool;
		private readonly SemaphoreSlim sendSemaphore = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Set by Reconnect or a send timeout, checked by the receive loop before each receive, and
		/// cleared after the next successful connect.
		/// </summary>
		private bool needReconnect;

		private bool isConnected;

		public WebSocketClient(
			ILoggerFactory loggerFactory,
			Uri connectionUri,
			IReconnectPolicy reconnectPolicy,
			ICredentials connectionCredentials)
			: this(
				loggerFactory,
				connectionUri,
				reconnectPolicy,
				connectionCredentials,
				UnbufferedArrayPool<byte>.Default)
		{
		}

		public WebSocketClient(
			ILoggerFactory loggerFactory,
			Uri connectionUri,
			IReconnectPolicy reconnectPolicy,
			ICredentials connectionCredentials,
			IArrayPool<byte> bufferPool)
			: base(loggerFactory.Create(nameof(WebSocketClient)))
		{
			Requires.NotNull(connectionUri, nameof(connectionUri));
			Requires.NotNull(reconnectPolicy, nameof(reconnectPolicy));
			Requires.NotNull(connectionCredentials, nameof(connectionCredentials));
			Requires.NotNull(loggerFactory, nameof(loggerFactory));
			Requires.NotNull(bufferPool, nameof(bufferPool));

			this.reconnectPolicy = reconnectPolicy;
			this.connectionUri = connectionUri;
			this.connectionCredentials = connectionCredentials;
			this.arrayPool = bufferPool;
		}

		/// <summary>
		/// Waits for the semaphore so an in-flight send finishes before disposal; the slot is never
		/// released, so a later send gets OperationCanceledException, and a second close returns
		/// when WaitAsync throws ObjectDisposedException.
		/// </summary>
		public override async Task CloseAsync()
		{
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
		/// Only sets the flag; the receive loop notices it when its current ReceiveAsync returns,
		/// so an idle connection is not dropped until a frame arrives or the socket ends.
		/// </summary>
		public void Reconnect()
		{
			this.needReconnect = true;
		}

		public event Func<ConnectingFailedReason, string, Task> ConnectingFailedAsync;

		public event Action Connected;

		public bool IsConnected => this.isConnected;

		private void SetIsConnected(bool value)
		{
			this.isConnected = value;
		}

		public event Func<ArraySegment<byte>, Task> ReceivedAsync;

		public Task StartReceivingAsync()
		{
			return this.StartAsync();
		}

		public Task StopReceivingAsync()
		{
			return this.StopAsync();
		}

		protected override Task OnStartAsync()
		{
			// RunAsync gets the stop token; if it is already cancelled, runTask completes as
			// cancelled and OnStopAsync logs that as a warning.
			this.runTask = Task.Run(() => this.RunAsync(this.connectionUri, this.StopCancellationToken), this.StopCancellationToken);
			this.Log.Info($"Started");
			return Task.CompletedTask;
		}

		protected override async Task OnStopAsync()
		{
			try
			{
				await this.runTask;
				this.runTask = null;
			}
			catch (Exception exception)
			{
				this.Log.Warn($"Execution stopped with exception: {exception.Message}");
			}

			this.Log.Info($"Stopped");
		}

		private async Task RunAsync(Uri uri, CancellationToken stopCancellationToken)
		{
			// Carried across attempts and passed back to the policy as the previous delay, so the
			// policy can grow it; a successful connect resets it to zero.
			var delay = TimeSpan.Zero;
			var number = Interlocked.Increment(ref WebSocketClient.connectionNumber);
			while (!stopCancellationToken.IsCancellationRequested)
			{
				try
				{
					this.Log.Info($"Connecting to {uri} (Number:{number}) as {this.connectionCredentials?.GetCredential(uri, string.Empty)?.UserName}");
					this.clientWebSocket = new ClientWebSocket();
					this.clientWebSocket.Options.Credentials = this.connectionCredentials;
					using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stopCancellationToken))
					{
						timeoutCancellationTokenSource.CancelAfter(WebSocketClient.ConnectionTimeout);

						await this.clientWebSocket.ConnectAsync(uri, timeoutCancellationTokenSource.Token);
					}

					this.SetIsConnected(true);
					this.Log.Info($"Connected to {uri} (Number:{number})");
					this.Connected?.Invoke();
					delay = TimeSpan.Zero;
					this.needReconnect = false;

					// Returns normally after a server close or a cancellation-driven close; other
					// exceptions reach the catch below and are reported as connection failures.
					await this.RunReceiveAndSendAsync(this.clientWebSocket, stopCancellationToken);
				}
				catch (Exception exception)
				{
					this.SetIsConnected(false);
					this.Log.Info(exception, $"Connection error: {(exception.InnerException ?? exception).Message}");

					try
					{
						// An inner WebException is classified by the helper; any other inner
						// exception keeps Unknown with the inner message, and with no inner
						// exception the outer message is used.
						var reason = ConnectingFailedReason.Unknown;
						string message;
						if (exception.InnerException != null)
						{
							if (exception.InnerException is WebException webException)
							{
								reason = ConnectingFailedReasonHelper.GetConnectingFailedReason(webException, out message);
							}
							else
							{
								message = exception.InnerException.Message;
							}
						}
						else
						{
							message = exception.Message;
						}

						// The delay is computed before the handlers run, so a throwing handler
						// does not skip it.
						delay = this.reconnectPolicy.GetReconnectDelay(delay, reason);

						var connectingFailedHandlers = this.ConnectingFailedAsync;
						if (connectingFailedHandlers != null)
						{
							await connectingFailedHandlers(reason, message);
						}
					}
					catch (Exception handlerException)
					{
						this.Log.Warn(handlerException, $"Exception on connection failed event handling: {handlerException.Message}");
					}
				}
				finally
				{
					this.SetIsConnected(false);
					this.clientWebSocket.SafeDispose(this.Log);
					this.clientWebSocket = null;
					this.Log.Info($"Terminated");
				}

				// Skips the delay; the while condition then ends the loop.
				if (stopCancellationToken.IsCancellationRequested)
				{
					continue;
				}

				// Zero here means the session ended without an exception, for example a normal
				// server close, so the policy is asked fresh with Unknown.
				if (delay == TimeSpan.Zero)
				{
					delay = this.reconnectPolicy.GetReconnectDelay(TimeSpan.Zero, ConnectingFailedReason.Unknown);
				}

				this.Log.Info($"Reconnecting to WebSocket server in {delay}");

				await ProcessorWithCancellationToken.SafeDelayAsync(delay, stopCancellationToken);
			}
		}

		/// <summary>
		/// Hands every collected array back to the pool and empties the list for reuse.
		/// </summary>
		private void ReturnBuffers(List<ArraySegment<byte>> buffers)
		{
			foreach (var buffer in buffers)
			{
				this.arrayPool.Return(buffer.Array, false);
			}

			buffers.Clear();
		}

		/// <summary>
		/// Reads the socket state directly, whereas IsConnected is a flag set by RunAsync.
		/// </summary>
		public bool IsActive => this.clientWebSocket?.State == WebSocketState.Open;

		/// <summary>
		/// Sends one at a time in order; the first failure stops the rest.
		/// </summary>
		async Task ISender<ArraySegment<byte>>.SendAsync(IEnumerable<ArraySegment<byte>> messages)
		{
			Requires.NotNull(messages, nameof(messages));

			foreach (var buffer in messages)
			{
				await this.SendAsync(buffer).ConfigureAwait(false);
			}
		}

		public async Task SendAsync(ArraySegment<byte> message)
		{
			Assumes.False(message.Count == 0, $"{nameof(message)}.Count == 0");
			Assumes.False(this.StopCancellationToken.IsCancellationRequested, $"{nameof(this.StopCancellationToken.IsCancellationRequested)}");

			var clientWebSocket = this.clientWebSocket;
			if ((clientWebSocket == null) || (clientWebSocket.State != WebSocketState.Open))
			{
				throw new NotConnectedException($"Client is not connected");
			}

			this.Log.Trace($"SEND REQUESTED: ({message.Count} bytes)");

			// The timeout covers both the semaphore wait and the send; when it fires, the callback
			// aborts the socket captured above and flags a reconnect.
			using var timeoutCancellationTokenSource = new CancellationTokenSource((int)WebSocketClient.ConnectionTimeout.TotalMilliseconds);
			var timeoutCancellationToken = timeoutCancellationTokenSource.Token;
			timeoutCancellationToken.Register(() => this.ResetConnection(clientWebSocket));

			using var sendCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationToken, this.StopCancellationToken);
			var sendCancellationToken = sendCancellationTokenSource.Token;
			try
			{
				await this.sendSemaphore.WaitAsync(sendCancellationToken).ConfigureAwait(false);
			}
			catch (ObjectDisposedException)
			{
				throw new OperationCanceledException("Client is closed", sendCancellationToken);
			}
			try
			{
				this.Log.Trace($"SEND STARTED: ({message.Count} bytes)");

				await clientWebSocket.SendAsync(message, WebSocketMessageType.Binary, true, sendCancellationToken).ConfigureAwait(false);

				this.Log.Trace($"SEND FINISHED: ({message.Count} bytes)");
			}
			catch (Exception exception)
			{
				// Timeouts log at Info, other failures at Debug; the exception is rethrown either
				// way.
				if (timeoutCancellationTokenSource.IsCancellationRequested)
				{
					this.Log.Info(exception, $"SEND INTERRUPTED ({message.Count} bytes): {exception.Message}");
				}
				else
				{
					this.Log.Debug(exception, $"SEND INTERRUPTED ({message.Count} bytes): {exception.Message}");
				}

				throw;
			}
			finally
			{
				// Reached only after the wait succeeded, because a failed wait throws before this
				// try.
				this.sendSemaphore.Release();
			}
		}

		private async Task RunReceiveAndSendAsync(ClientWebSocket clientWebSocket, CancellationToken stopCancellationToken)
		{
			Requires.NotNull(clientWebSocket, nameof(clientWebSocket));

			this.Log.Trace("Started");

			// Holds every rented segment of the message being assembled, so the finally can return
			// them on any exit.
			var buffers = new List<ArraySegment<byte>>(20);

			try
			{
				var bytesRead = 0;
				// CloseSent keeps the loop receiving so the server's close reply can be read.
				while (clientWebSocket.State == WebSocketState.Open || clientWebSocket.State == WebSocketState.CloseSent)
				{
					if (this.needReconnect)
					{
						throw new OperationCanceledException("Reconnection is needed");
					}

					var buffer = new ArraySegment<byte>(this.arrayPool.Rent(BufferSegmentSize));
					buffers.Add(buffer);
					var receiveResult = await clientWebSocket.ReceiveAsync(buffer, stopCancellationToken).ConfigureAwait(false);
					bytesRead += receiveResult.Count;
					// Trims the last segment to the bytes actually received; for a 10000-byte
					// message arriving as 4096, 4096 and 1808 bytes, only the last is shortened,
					// and bytesRead becomes 10000.
					if (receiveResult.Count != buffer.Count)
					{
						buffers[buffers.Count - 1] = new ArraySegment<byte>(buffer.Array, 0, receiveResult.Count);
					}

					// Breaking leaves the segments for the finally to return; the method returns
					// normally and RunAsync reconnects after a policy delay.
					if (receiveResult.MessageType == WebSocketMessageType.Close)
					{
						this.Log.Info($"Server asked to close connection");
						break;
					}

					if (!receiveResult.EndOfMessage)
					{
						continue;
					}

					// One array of at least bytesRead bytes, viewed as exactly bytesRead, receives
					// the joined message.
					var slideBuffer = new ArraySegment<byte>(this.arrayPool.Rent(bytesRead), 0, bytesRead);
					buffers.Copy(slideBuffer);

					// Fragments go back to the pool first; the joined buffer is then listed so it
					// is returned after the handlers, or by the finally if they throw, so handlers
					// must not keep the segment once their task completes.
					this.ReturnBuffers(buffers);
					buffers.Add(slideBuffer);

					this.Log.Trace($"RECEIVED: ({bytesRead} bytes)");
					await this.ReceivedAsync.SafeWhenInvokeAll(slideBuffer);

					this.ReturnBuffers(buffers);
					// The list is empty here, so this shrinks capacity back to 20 after a message
					// with many fragments.
					buffers.Capacity = 20;
					bytesRead = 0;
				}
			}
			catch (Exception exception)
			{
				// Stop and reconnect requests surface as cancellations and get a graceful close
				// without a token; other errors propagate to RunAsync.
				if (exception is TaskCanceledException || exception is OperationCanceledException)
				{
					try
					{
						await clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Connection terminated", CancellationToken.None).ConfigureAwait(false);

						this.Log.Info("Connection closed normally");
					}
					catch (Exception closeException)
					{
						this.Log.Info(closeException, $"Failed to gracefully close connection: {closeException.Message}");
					}
				}
				else
				{
					throw;
				}
			}
			finally
			{
				this.ReturnBuffers(buffers);
			}

			this.Log.Info($"Closed");
		}

		/// <summary>
		/// Called from the send timeout callback; flags a reconnect, then aborts the socket so the
		/// receive loop ends and RunAsync starts a new session.
		/// </summary>
		private void ResetConnection(ClientWebSocket clientWebSocket)
		{
			this.Reconnect();

			try
			{
				clientWebSocket.Abort();
			}
			catch (Exception exception)
			{
				this.Log.Info(exception, $"Exception on connection aborting");
			}

			this.Log.Info("Connection aborted due to send timeout");
		}
	}
}
