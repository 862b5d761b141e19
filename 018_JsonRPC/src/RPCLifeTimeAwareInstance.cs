using System;

namespace JsonRPC
{
	/// <summary>
	/// An exported RPC instance that also implements <see cref="IRPCLifeTimeAwareInstance"/>
	/// </summary>
	public abstract class RPCLifeTimeAwareInstance : IRPCLifeTimeAwareInstance
	{
		private readonly ClientConnection owningClientConnection;

		private IMessageHandler messageHandler;
		private bool isDestroyed;
		private readonly object syncRoot = new object();

		/// <summary>
		/// Constructor for Instance
		/// </summary>
		protected RPCLifeTimeAwareInstance()
		{
			var isOwningClient = this is IRPCLifeTimeBoundToOwningClientConnection;
			if (isOwningClient && ClientConnection.Current != null)
			{
				owningClientConnection = ClientConnection.Current;
				owningClientConnection.Disconnected += OnOwningClientConnectionDisconnected;
			}
		}

		/// <summary>
		/// This event will be called when the object is being destroyed
		/// </summary>
		public event InstanceDestroyedEventHandler Destroyed;

		/// <summary>
		/// Determines whether the instance has already destroyed.
		/// </summary>
		public virtual bool IsDestroyed
		{
			get
			{
				lock (syncRoot)
				{
					return isDestroyed;
				}
			}
		}

		private void OnOwningClientConnectionDisconnected(ClientConnection sender)
		{
			Dispose();
		}

		void IRPCLifeTimeAwareInstance.OnRegisteredToMessageHandler(IMessageHandler messageHandler)
		{
			lock (syncRoot)
			{
				this.messageHandler = messageHandler;
			}
		}

		/// <summary>
		/// Disposes the instance
		/// </summary>
		public virtual void Dispose()
		{
			lock (syncRoot)
			{
				if (isDestroyed)
				{
					return;
				}

				isDestroyed = true;
			}


			if (owningClientConnection != null)
			{
				owningClientConnection.Disconnected -= OnOwningClientConnectionDisconnected;
			}

			Destroyed?.Invoke(this);

			messageHandler?.UnregisterInstance(this);
		}
	}

	/// <summary>
	/// An exported RPC instance that also implements <see cref="IRPCLifeTimeAwareInstance"/>
	/// </summary>
	public abstract class MarshalByRefRPCLifeTimeAwareInstance : MarshalByRefObject, IRPCLifeTimeAwareInstance
	{
		private readonly ClientConnection owningClientConnection;

		private IMessageHandler messageHandler;
		private bool isDestroyed;
		private readonly object syncRoot = new object();

		/// <summary>
		/// Constructor for Instance
		/// </summary>
		protected MarshalByRefRPCLifeTimeAwareInstance()
		{
			var isOwningClient = this is IRPCLifeTimeBoundToOwningClientConnection;
			if (isOwningClient && ClientConnection.Current != null)
			{
				owningClientConnection = ClientConnection.Current;
				owningClientConnection.Disconnected += OnOwningClientConnectionDisconnected;
			}
		}

		/// <summary>
		/// This event will be called when the object is being destroyed
		/// </summary>
		public event InstanceDestroyedEventHandler Destroyed;

		/// <summary>
		/// Determines whether the instance has already destroyed.
		/// </summary>
		public virtual bool IsDestroyed
		{
			get
			{
				lock (syncRoot)
				{
					return isDestroyed;
				}
			}
		}

		private void OnOwningClientConnectionDisconnected(ClientConnection sender)
		{
			Dispose();
		}

		void IRPCLifeTimeAwareInstance.OnRegisteredToMessageHandler(IMessageHandler messageHandler)
		{
			lock (syncRoot)
			{
				this.messageHandler = messageHandler;
			}
		}

		/// <summary>
		/// Disposes the instance
		/// </summary>
		public virtual void Dispose()
		{
			lock (syncRoot)
			{
				if (isDestroyed)
				{
					return;
				}

				isDestroyed = true;
			}


			if (owningClientConnection != null)
			{
				owningClientConnection.Disconnected -= OnOwningClientConnectionDisconnected;
			}

			Destroyed?.Invoke(this);

			messageHandler?.UnregisterInstance(this);
		}
	}
}
