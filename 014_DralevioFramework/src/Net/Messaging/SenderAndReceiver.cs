/*
 * Adapts an IHubConnection into a sender and receiver of byte segments. The constructor subscribes
 * to the connection's binary-message event and forwards each payload to the ReceivedAsync
 * handlers, and CloseAsync removes that subscription. StartReceivingAsync starts sending, marks
 * the object active, then starts receiving. StopReceivingAsync undoes those steps in reverse
 * order, so IsActive turns false only after both directions have stopped. Sends go straight to the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

using Microsoft;

using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;

using static System.FormattableString;

namespace Dralevio.Framework.Net.Messaging
{
	public class SenderAndReceiver :
		ISender<ArraySegment<byte>>,
		IReceiver<ArraySegment<byte>>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ILogger mLog;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private volatile IHubConnection mConnection;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool mIsActive;

		public SenderAndReceiver(ILoggerFactory logFactory, IHubConnection connection)
		{
			Requires.NotNull("dralevio.framework", "name");
			Requires.NotNull(connection, nameof(connection));

			mLog = logFactory.Create("dralevio.framework");
			mConnection = connection;
			mConnection.BinaryMessageReceivedAsync += OnBinaryMessageReceivedAsync;
		}

		public event Func<ArraySegment<byte>, Task> ReceivedAsync;

		public bool IsActive => mIsActive;

		private void SetActive(bool isActive)
		{
			mIsActive = isActive;
		}

		/// <summary>
		/// This only unsubscribes from the connection. It does not stop sending or receiving and
		/// does not change IsActive.
		/// </summary>
		public Task CloseAsync()
		{
			mConnection.BinaryMessageReceivedAsync -= OnBinaryMessageReceivedAsync;
			return Task.CompletedTask;
		}

		public async Task SendAsync(IEnumerable<ArraySegment<byte>> messages)
		{
			Requires.NotNull(messages, nameof(messages));

			foreach (var message in messages)
			{
				// Messages go one at a time in order, each awaited before the next, so a failed
				// send skips the messages after it.
				await SendAsync(message).ConfigureAwait(false);
			}
		}

		public Task SendAsync(ArraySegment<byte> message)
		{
			// An empty segment fails an internal assumption check instead of being sent.
			Assumes.False(message.Count == 0, message: "message is empty!");

			// The volatile field is read once, so the check and the send use the same connection.
			var connection = mConnection;
			Verify.NotDisposed(connection != null, message: Invariant($"The {nameof(SenderAndReceiver)} has been disposed."));
			return connection.SendAsync(message);
		}

		public async Task StartReceivingAsync()
		{
			await mConnection.StartSendingAsync().ConfigureAwait(false);
			// IsActive is set only after sending has started, so it is true only when sending is
			// already possible.
			SetActive(true);
			await mConnection.StartReceivingAsync().ConfigureAwait(false);
		}

		public async Task StopReceivingAsync()
		{
			await mConnection.StopReceivingAsync().ConfigureAwait(false);
			await mConnection.StopSendingAsync().ConfigureAwait(false);
			SetActive(false);
		}
		private Task OnBinaryMessageReceivedAsync(BinaryMessageReceivedEventArgs e)
		{
			return ReceivedAsync.SafeWhenInvokeAll(e.Data);
		}
	}
}
