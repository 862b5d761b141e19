/*
 * One access point as a lifetime-aware RPC instance. SSID requests ONCE_PER_COMMAND caching, while
 * signal strength and connection state carry plain RPC attributes.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Wifi;

[RPC("garmeVan.network.wifi.accessPoint")]
public interface IWifiAccessPoint : IRPCLifeTimeAwareInstance
{
    [RPC(CacheType = CacheType.ONCE_PER_COMMAND)]
    string SSID { get; }

    [RPC]
    float SignalStrength { get; }

    [RPC]
    bool IsConnected { get; }
}
