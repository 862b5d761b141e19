/*
 * Wraps a hub connection and re-raises its closed event as ConnectionClosedAsync, passing this
 * client to subscribers instead of the connection's ClosedEventArgs. CloseAsync unsubscribes from
 * the connection and closes it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft;

namespace Dralevio.Framework.Net.Hubs
{
	public sealed class HubClient : IHubClient
	{
		#region Instance Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IHubConnection m_connection;

		#endregion

		#region Constructors

		public HubClient(IHubConnection connection)
		{
			Requires.NotNull(connection, nameof(connection));

			Connection = connection;

			// Subscribe to events
			Connection.ClosedAsync += OnConnectionClosedAsync;
		}

		#endregion

		#region Public Properties

		public IHubConnection Connection
		{
			get => m_connection;
			private set => m_connection = value;
		}

		#endregion

		#region Events

		[field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public event Func<IHubClient, Task> ConnectionClosedAsync;

		#endregion

		#region Public Methods

		public Task CloseAsync()
		{
			// Extract the connection, and set our reference to null
			var connection = Connection;
			// The reference is cleared before the null check, so a second CloseAsync call returns
			// a completed task and does not close the connection again.
			Connection = null;

			if (connection != null)
			{
				// Detach from event
				connection.ClosedAsync -= OnConnectionClosedAsync;

				// Close connection
				return connection.CloseAsync();
			}

			return Task.CompletedTask;
		}

		#endregion

		#region Event Handlers

		private Task OnConnectionClosedAsync(ClosedEventArgs e) => ConnectionClosedAsync.SafeWhenInvokeAll(this);

		#endregion
	}
}
