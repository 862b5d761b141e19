/*
 * Exposes Wi-Fi access points over RPC, both the full list and the connected ones.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Wifi;

[RPC("garmeVan.network.wifi")]
public interface IWifi
{
    [RPC]
    IWifiAccessPoint[] AccessPoints { get; }

    [RPC]
    IWifiAccessPoint[] ConnectedAccessPoints { get; }
}
