using System;
using System.Threading.Tasks;
using JsonRPC.Exceptions;
using JsonRPC.Statistics;
using Newtonsoft.Json;

namespace JsonRPC
{
	public class MessageServer : IDisposable
	{
		public readonly IMessageHandler Handler;
		private bool isStarted;

		public MessageServer(IMessageServerConnector connector, IMessageHandler handler = null)
		{
			if (handler == null)
			{
				handler = new MessageHandler();
			}

			Handler = handler;

			Connector = connector ?? throw new ArgumentNullException(nameof(connector), "A connector must be provided.");
			Connector.ClientMessageReceived += Server_MessageReceived;
			Connector.ClientConnected += Server_ClientConnected;
			Connector.ClientDisconnected += Server_ClientDisconnected;
			Connector.ClientNotAuthorized += Server_ClientNotAuthorized;
			Connector.ClientError += Server_ClientError;
		}

		/// <summary>
		/// Returns the server's address
		/// </summary>
		public string Address => Connector.Address;

		public IMessageServerConnector Connector { get; }

		/// <summary>
		/// Gets or sets the used statistics context
		/// </summary>
		public IStatistics Statistics
		{
			get => Connector.Statistics;
			set => Connector.Statistics = value;
		}

		/// <summary>
		/// Returns an array containing all current client connections to the server
		/// </summary>
		public ClientConnection[] Connections => Connector.Connections;

		/// <summary>
		/// Shuts down the server and frees the an underlying resources
		/// </summary>
		public void Dispose()
		{
			if (isStarted)
			{
				Stop();
			}

			Connector.Dispose();
		}

		/// <summary>
		/// This event will be thrown whenever a client connects to this server
		/// </summary>
		public event MessageServerClientConnectionConnectedEventHandler ClientConnected;

		/// <summary>
		/// This event will be thrown whenever a client is disconnected from the server
		/// </summary>
		public event MessageServerClientConnectionDisconnectedEventHandler ClientDisconnected;

		/// <summary>
		/// This event will be thrown whenever a client is not authorized to connect to this server
		/// </summary>
		public event MessageServerClientConnectionNotAuthorizedEventHandler ClientNotAuthorized;

		/// <summary>
		/// This event will be thrown whenever an error occurs
		/// </summary>
		public event MessageServerClientConnectionErrorEventHandler ClientError;

		/// <summary>
		/// Starts the server's connector and enables requests
		/// </summary>
		public void Start()
		{
			if (isStarted)
			{
				throw new AlreadyStartedException("MessageServer is already running.");
			}

			isStarted = true;

			Connector.Start();
		}

		private void Server_ClientError(IMessageServerConnector server, ClientConnection connection, Exception exception)
		{
			ClientError?.Invoke(this, connection, exception);
		}

		private async void Server_MessageReceived(IMessageServerConnector server, ClientConnection connection, string message)
		{
			var result = await Handler.Handle(connection, message).ConfigureAwait(false);
			if (result == null)
				return;

			try
			{
				var serialized = JsonConvert.SerializeObject(result, typeof(Messages.Client.MethodCallResponse), JsonSerializerHelper.DefaultSerializerSettings);
				connection.Send(serialized);
			}
			catch (Exception exception)
			{
				ClientError?.Invoke(this, connection, exception);
			}
		}

		private void Server_ClientConnected(IMessageServerConnector server, ClientConnection connection)
		{
			ClientConnected?.Invoke(this, connection);
		}

		private void Server_ClientDisconnected(IMessageServerConnector server, ClientConnection connection)
		{
			ClientDisconnected?.Invoke(this, connection);
		}

		private void Server_ClientNotAuthorized(IMessageServerConnector server, ClientConnection connection, IClientConnectionAuthorizator authorizator)
		{
			ClientNotAuthorized?.Invoke(this, connection, authorizator);
		}

		/// <summary>
		/// Stops the server
		/// </summary>
		public void Stop()
		{
			if (!isStarted)
			{
				return;
			}

			isStarted = false;

			Connector.Stop();
		}
	}
}
