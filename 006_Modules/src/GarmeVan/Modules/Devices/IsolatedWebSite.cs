/*
 * Device exposed over RPC that gives each instance its own message hub, named from a static
 * counter shared by all instances. The hub is disposed and cleared together with the device. The
 * config class carries the URL, two flags and a JSON startup configuration.
 */
using DryIoc;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.MessageHubs;

namespace GarmeVan.Modules.Devices
{
	[RPC("garmeVan.io.devices.device.isolatedWebSite")]
	[Device("IsolatedWebSite")]
	public class IsolatedWebSite : RemoteDeviceAsyncBase<IsolatedWebSiteConfig>
	{
		public IsolatedWebSite(DeviceRegistrationData registrationData, IContainer container, IMessageHubs messageHubs) : base(registrationData, container)
		{
			MessageHub = messageHubs.Create($"deviceMessageHub{_deviceMessageHubId.Next}");
		}

		private static readonly GarmeVan.Common.IdIntValue _deviceMessageHubId = new GarmeVan.Common.IdIntValue(0);

		[RPC(cacheType: CacheType.None)]
		public IMessageHub MessageHub { get; private set; }

		public override void Dispose()
		{
			// Because of the null check and reset, a second Dispose does not dispose the hub
			// again.
			base.Dispose();
			MessageHub?.Dispose();
			MessageHub = null;
		}
	}

	public class IsolatedWebSiteConfig
	{
		public string Url { get; set; }
		public bool WebSiteFiresReadySignal { get; set; }
		public bool VisualDebugging { get; set; }
		public JObject StartupConfiguration { get; set; }
	}
}
