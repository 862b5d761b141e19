using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Maintenance
{
    public delegate void SuspendedEventHandler();

    public delegate void ResumedEventHandler();

    /// <summary>Power settings, standby, reboot and shutdown of the machine.</summary>
    [RPC("garmeVan.maintenance")]
    public interface IMaintenance
    {
        [RPC]
        event SuspendedEventHandler Suspended;

        [RPC]
        event ResumedEventHandler Resumed;

        [RPC]
        void ApplyPowerManagementSettings();

        [RPC]
        Task ApplyPowerManagementSettingsAsync();

        [RPC]
        void SuspendMachine(int wakeUpInSeconds = 0);

        [RPC]
        void RebootMachine();

        [RPC]
        void ShutdownMachine();
    }
}
