/*
 * Applies or removes startup settings asynchronously and exposes the currently applied
 * StartupSettings as a read-only RPC property.
 */
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.startup")]
    public interface IGarmeVanServiceStartup
    {
        [RPC]
        Task ApplyStartupSettingsAsync(StartupSettings startupSettings);

        [RPC]
        Task RemoveStartupSettingsAsync();

        [RPC]
        StartupSettings CurrentStartupSettings { get; }
    }
}
