using JsonRPC;
using JsonRPC.Windows.NetPipes;

namespace GarmeVan.Watchdog
{
	/// <summary>
	/// A pingable message client is a message client with control
	/// when messages arrive which should be pinged.
	/// </summary>
	public class PingableMessageClient : MessageClient
	{
		private PingableComponent pingableComponent;

		/// <summary>
		/// Creates the client and registers it as a pingable component, answering pings
		/// once the event queue is idle
		/// </summary>
		/// <param name="address"></param>
		/// <param name="name"></param>
		public PingableMessageClient(string address, string name) : base(new NetPipeClient(address, name))
		{
			var descriptionString = "Server: " + address + ", name: " + name + StringResources.GetString(-1765359818);

			pingableComponent = Ponger.Current.AddPingableComponent(descriptionString, ReceivedPingFromServer);
		}

		private void ReceivedPingFromServer(PongDelegate pong)
		{
			CheckEventQueueIsIdle(() => pong());
		}


		/// <summary>
		/// Disposes the pingable component and the client
		/// </summary>
		public override void Dispose()
		{
			// Destroy the pingable component to exclude this client from checking 
			pingableComponent.Dispose();

			// Now disconnect
			base.Dispose();
		}
	}
}
