using System;

namespace GarmeVan.Watchdog
{
	/// <summary>
	/// PongPingable is just a pingable instance which controls
	/// the time out. Whenever an instance is being pinged with
	/// the pingable, I can be sured that the pong corresponds to
	/// it.
	/// </summary>
	public class PingableComponent : IDisposable
	{
		private Ponger pongOwner;

		private readonly object syncMonitor;
		private readonly Func<string> getDescription;
		private PongDelegate pongToCallWhenReceivePong;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="getDescription"></param>
		internal PingableComponent(Ponger owner, Func<string> getDescription)
		{
			syncMonitor = new object();
			this.getDescription = getDescription;
			pongOwner = owner;
		}

		/// <summary>
		/// Description of this component
		/// </summary>
		public string Description
		{
			get
			{
				return getDescription();
			}
		}

		/// <summary>
		/// Checking whether this component is waitinig for a pong
		/// </summary>
		public bool IsWaitingForPong
		{
			get
			{
				lock (syncMonitor)
				{
					return pongToCallWhenReceivePong != null;
				}
			}
		}

		/// <summary>
		/// Called whenever a ping is received
		/// </summary>
		public event PingReceivedEventHandler PingReceived;

		/// <summary>
		/// Called for disposer of this pingable instance
		/// </summary>
		public void Dispose()
		{
			lock (syncMonitor)
			{
				// Pretend is like interrupted
				var pondDelegate = pongToCallWhenReceivePong;
				if (pondDelegate != null)
				{
					pondDelegate();
				}
				pongToCallWhenReceivePong = null;
			}

			if (pongOwner != null)
			{
				pongOwner.RemovePingableComponent(this);
			}
			pongOwner = null;
		}

		/// <summary>
		/// Called whenever a pong is being invoked
		/// </summary>
		internal void Ping(PongDelegate pong)
		{
			lock (syncMonitor)
			{
				pongToCallWhenReceivePong = pong;
			}

			PingReceived?.Invoke(ThePong);
		}

		/// <summary>
		/// Called whenever a pong reaction on a lifechecked message is received
		/// </summary>
		private void ThePong()
		{
			lock (syncMonitor)
			{
				var pondDelegate = pongToCallWhenReceivePong;
				if (pondDelegate != null)
				{
					pondDelegate();
				}
				pongToCallWhenReceivePong = null;
			}
		}
	}
}
