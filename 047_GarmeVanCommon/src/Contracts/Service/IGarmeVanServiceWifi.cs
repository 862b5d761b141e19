/*
 * Defines the RPC contract for Wi-Fi. The service hands out adapter objects, each adapter lists
 * its available networks or reports its current connection, and each network exposes signal and
 * security details and carries ConnectAsync. Both adapters and networks derive from
 * IRPCLifeTimeAwareInstance.
 */
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
	[RPC("garmeVan.service.wifi")]
	public interface IGarmeVanServiceWifi
	{
		[RPC]
		Task<IWiFiAdapter[]> GetAdaptersAsync();
	}

    [RPC("garmeVan.service.wifi.adapter")]
    public interface IWiFiAdapter : IRPCLifeTimeAwareInstance
	{
		[RPC]
		Task<string> GetConnectedSsidAsync();

		[RPC]
		Task<IWiFiAvailableNetwork[]> GetAvailableNetworksAsync();

		[RPC]
		Task DisconnectAsync();

		[RPC]
		Task<IWiFiAvailableNetwork> GetConnectedNetworkAsync();
	}

    [RPC("garmeVan.service.wifi.adapter.network")]
    public interface IWiFiAvailableNetwork : IRPCLifeTimeAwareInstance
	{
        [RPC]
		string Ssid { get; }

        /// <summary>
        /// Adapter, Bssid, AuthenticationType and IsPasswordProtected are marked CacheType.Forever,
        /// while Ssid, the signal values and IsHidden use the plain RPC attribute.
        /// </summary>
        [RPC(CacheType = CacheType.Forever)]
        IWiFiAdapter Adapter { get; }


		[RPC(CacheType = CacheType.Forever)]
		string Bssid { get; }

		[RPC]
		double NetworkRssiInDecibelMilliwatts { get; }

		[RPC]
		byte SignalBars { get; }

		[RPC(CacheType = CacheType.Forever)]
		NetworkAuthenticationType AuthenticationType { get; }

		[RPC]
		bool IsHidden { get; }

		[RPC(CacheType = CacheType.Forever)]
		bool IsPasswordProtected { get; }

		[RPC]
		Task<WiFiConnectionStatus> ConnectAsync(WiFiReconnectionKind reconnectionKind, string password = null,
			string ssid = null, WiFiConnectionMethod connectionMethod = WiFiConnectionMethod.Default);
	}
}
