/*
 * Asynchronous RPC contract acting on one network adapter at a time, identified by a networkId
 * string. It reads static IP settings, switches between DHCP and static addressing with a
 * SuccessReturnCodes result, and enables, disables or restarts the adapter.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.lan")]
    public interface IGarmeVanServiceLan
    {
        [RPC]
        Task<StaticIPSettings> GetStaticIPSettingsAsync(string networkId);

        [RPC]
        Task<SuccessReturnCodes> EnableDHCPAsync(string networkId);

        [RPC]
        Task<SuccessReturnCodes> EnableStaticIPAsync(string networkId, StaticIPSettings staticIPSettings);

        [RPC]
        Task EnableAsync(string networkId);

        [RPC]
        Task DisableAsync(string networkId);

        [RPC]
        Task RestartAsync(string networkId);

    }
}
