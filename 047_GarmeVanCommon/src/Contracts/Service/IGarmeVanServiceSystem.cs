/*
 * Machine-level service contract. It stores the application user's and the auto-logon credentials,
 * reboots or shuts down, applies and restores power-management idle timeouts, and turns auto logon
 * on and off. It also sets or reads the shell replacement per user or machine-wide, starts a
 * Windows service by name and opens registry keys.
 */
using GarmeVan.Common.User;
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.system")]
    public interface IGarmeVanServiceSystem
    {
        [RPC]
        UserCredentials GarmeVanUserCredentials { get; set; }

        [RPC]
        UserCredentials AutoLogonUserCredentials { get; set; }

        [RPC]
        void Reboot();

        [RPC]
        void Shutdown();

        /// <summary>
        /// Each bool picks one idle timeout to disable; both this method and
        /// RestorePowerManagementSettings return a PowerManagementSetting array.
        /// </summary>
        [RPC]
        PowerManagementSetting[] ApplyPowerManagementSettings(bool disableHibernateIdleTimeout, bool disableSleepIdleTimeout, bool disableDisplayIdleTimeout);

        [RPC]
        PowerManagementSetting[] RestorePowerManagementSettings();

        [RPC]
        void RemovePermanentSettings();

        [RPC]
        void EnableAutoLogon(UserCredentials userCredentials);

        [RPC]
        void DisableAutoLogon();

        [RPC]
        bool IsAutoLogonActive { get; }

        /// <summary>
        /// The per-user variants take credentials and are asynchronous; the machine-wide pair below
        /// is synchronous and takes none.
        /// </summary>
        [RPC]
        Task SetShellReplacement(UserCredentials userCredentials, ShellType shellType);

        [RPC]
        Task<ShellType> GetShellReplacement(UserCredentials userCredentials);

        [RPC]
        void SetShellReplacementForMachine(ShellType shellType);

        [RPC]
        ShellType GetShellReplacementForMachine();

        [RPC]
        void StartService(string serviceName);

        /// <summary>
        /// elevated defaults to false, so callers must request elevation explicitly.
        /// </summary>
        [RPC]
        IRegistryKey GetRegistryKey(string path, bool elevated = false);
    }
}
