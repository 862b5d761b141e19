/*
 * Carries out machine-level administration for a Windows service: Winlogon auto logon, the machine
 * and per-user shell, power settings, reboot and shutdown, service start, and removal of counters
 * and event sources. Credentials go through UserCredentialStorageHelper under fixed key names. The
 * auto logon password is kept as LSA private data rather than as a registry value. One
 * PowerManagement instance is shared by the constructor, ApplyPowerManagementSettings and
 * RestorePowerManagementSettings. Shell values are mapped to ShellType by exact comparison with
 * the quoted GarmeVan.exe path, which is computed once at construction.
 */
using Microsoft.Win32;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Security;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using GarmeVan.Service.Utils;
using Vanara.PInvoke;
using ShellType = GarmeVan.Common.Contracts.Service.ShellType;

namespace GarmeVan.Service.Modules
{
    /// <summary>
    /// Implements IGarmeVanServiceSystem. Every Winlogon access goes through the 64-bit view of
    /// HKLM, so a 32-bit process still reaches the same key.
    /// </summary>
    public sealed class GarmeVanServiceSystem : IGarmeVanServiceSystem
    {
        private readonly IGarmeVanServiceLogger logger;
        /// <summary>
        /// Reads and writes per-user shells for GetShellReplacement and SetShellReplacement.
        /// </summary>
        private readonly IGarmeVanServiceUsers serviceUsers;
        /// <summary>
        /// Holds power settings across calls. The values staged in the constructor sit on this
        /// instance alongside later ones, so Apply covers them as well.
        /// </summary>
        private readonly GarmeVan.Common.PowerManagement powerManagement = new GarmeVan.Common.PowerManagement();
        /// <summary>
        /// Quoted full path of GarmeVan.exe. GetShellTypeValue matches against it exactly, quotes
        /// included.
        /// </summary>
        private readonly string defaultSystemReplacementShell;

        /// <summary>
        /// Initializes a new instance of the <see cref="GarmeVanServiceSystem"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="users">The users.</param>
        public GarmeVanServiceSystem(IGarmeVanServiceLogger logger, IGarmeVanServiceUsers users)
        {
            this.logger = logger;
            this.serviceUsers = users;
            // Stages the power button, sleep button and lid actions on the shared instance. They
            // reach the system only when Apply runs on it.
            this.powerManagement.Set(PowerManagementSetting.EventAction_ButtonPower, 1);
            this.powerManagement.Set(PowerManagementSetting.EventAction_ButtonSleep, 0);
            this.powerManagement.Set(PowerManagementSetting.EventAction_LidClose, 0);
            // Uses the process working directory, so the executable path depends on where the
            // service was started from.
            string installationPath = Directory.GetCurrentDirectory();
            // If the working directory is C:\App, the result is "C:\App\GarmeVan.exe" with the
            // surrounding double quotes kept in the string.
            this.defaultSystemReplacementShell = $@"""{Path.GetFullPath(Path.Combine(installationPath, @"GarmeVan.exe"))}""";
        }

        /// <summary>
        /// Credentials for the Windows auto logon user. Both accessors log the credential text, and
        /// setting null resets the stored entry.
        /// </summary>
        public UserCredentials AutoLogonUserCredentials
        {
            get
            {
                UserCredentials userCredentials = UserCredentialStorageHelper.GetUserCredentials(Constants.AutomaticLogonUserKeyName, Constants.AutomaticLogonDomainKeyName, Constants.StoreAutomaticLogonPasswordKeyName);
                this.logger.Info(userCredentials != null ? $"Read user credentials for automatic logon user:\r\n{userCredentials}" : "Auto logon user not set.");
                return userCredentials;
            }

            set
            {
                this.logger.Info(value != null ? $"Write user credentials for automatic logon user:\r\n{value}" : "Resetting user credentials for automatic logon user.");
                UserCredentialStorageHelper.SetUserCredentials(value, Constants.AutomaticLogonUserKeyName, Constants.AutomaticLogonDomainKeyName, Constants.StoreAutomaticLogonPasswordKeyName);
            }
        }

        /// <summary>
        /// Credentials for the account that runs GarmeVan, stored under its own set of key names.
        /// </summary>
        public UserCredentials GarmeVanUserCredentials
        {
            get
            {
                UserCredentials userCredentials = UserCredentialStorageHelper.GetUserCredentials(Constants.GarmeVanUserKeyName, Constants.GarmeVanDomainKeyName, Constants.StoreGarmeVanPasswordKeyName);
                this.logger.Info(userCredentials != null ? $"Read user credentials for GarmeVan run user:\r\n{userCredentials}" : "GarmeVan run user not set.");
                return userCredentials;
            }

            set
            {
                this.logger.Info(value != null ? $"Write user credentials for GarmeVan run user:\r\n{value}" : "Resetting user credentials for GarmeVan run user.");
                UserCredentialStorageHelper.SetUserCredentials(value, Constants.GarmeVanUserKeyName, Constants.GarmeVanDomainKeyName, Constants.StoreGarmeVanPasswordKeyName);
            }
        }

        public bool IsAutoLogonActive
        {
            get
            {
                using RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey regKey = hklmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true);
                // A missing AutoAdminLogon defaults to "0". Only the exact string "1" counts as
                // active.
                return "1" == (string)regKey.GetValue("AutoAdminLogon", "0");
            }
        }

        /// <inheritdoc />
        public void DisableAutoLogon()
        {
            this.logger.Info("Disabling windows auto logon...");
            using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey regKey = hklmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true))
            {
                regKey.SetValue(@"DefaultUsername", string.Empty);
                regKey.SetValue(@"DefaultDomainName", string.Empty);
                // Passing false lets the delete succeed when the value is already absent.
                regKey.DeleteValue(@"DefaultPassword", false);
                regKey.SetValue(@"AutoAdminLogon", "0");
                regKey.DeleteValue(@"ReportBootOk", false);
                // Turns the Ctrl+Alt+Del requirement back on, while EnableAutoLogon turns it off.
                regKey.SetValue(@"DisableCAD", "1");
                regKey.Close();
            }

            // Clears the LSA copy of the password, which EnableAutoLogon writes in place of a
            // registry value.
            LsaUtils.StorePrivateData(@"DefaultPassword", null);
            // Goes through the property setter, so the reset is logged and the stored credentials
            // are cleared.
            AutoLogonUserCredentials = null;
        }

        /// <inheritdoc />
        public void EnableAutoLogon(UserCredentials userCredentials)
        {
            this.logger.Info($"Enabling windows auto logon with user credentials...\r\n{userCredentials}");
            using (RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey regKey = hklmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true))
            {
                regKey.SetValue(@"DefaultUsername", userCredentials.UserName);
                // The domain is handed to SetOrDeleteValue, not SetValue, unlike the user name.
                regKey.SetOrDeleteValue(@"DefaultDomainName", userCredentials.Domain);
                regKey.SetValue(@"AutoAdminLogon", "1");
                regKey.SetValue(@"DisableCAD", "0");
                regKey.Close();
            }

            // Winlogon reads DefaultPassword from LSA private data here, so no plain-text registry
            // value is written.
            LsaUtils.StorePrivateData(@"DefaultPassword", userCredentials.Password);
            // Records the credentials so AutoLogonUserCredentials reports the active logon user.
            AutoLogonUserCredentials = userCredentials;
        }

        /// <inheritdoc />
        public ShellType GetShellReplacementForMachine()
        {
            this.logger.Info("Get shell replacement for machine...");
            using RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey regKey = hklmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true);
            string shellReplacement = (string)regKey.GetValue("Shell", null);
            // A missing Shell value (null) or any string other than the GarmeVan path maps to
            // WindowsExplorerShell.
            return this.GetShellTypeValue(shellReplacement);
        }

        /// <inheritdoc />
        public void Reboot()
        {
            this.logger.Info("Rebooting machine...");
            // The shutdown call needs this privilege on the process token. If granting fails, the
            // method returns without acting and without logging.
            if (TokenUtils.GrantPrivilege("SeShutdownPrivilege"))
            {
                // Reboot
                AdvApi32.InitiateSystemShutdownEx(null, null,
                    0, true, true, SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
            }
        }

        /// <inheritdoc />
        public void RemovePermanentSettings()
        {
            // Remove performance counters and event log sources
            ProcessPerformanceCounterAggregator.RemovePerformanceCounterCategory(Constants.GarmeVan);
            // Checking first keeps the delete from running on a source that was never registered.
            if (EventLog.SourceExists(Constants.GarmeVan))
            {
                EventLog.DeleteEventSource(Constants.GarmeVan);
            }
        }

        /// <inheritdoc/>
        public PowerManagementSetting[] ApplyPowerManagementSettings(bool disableHibernateIdleTimeout, bool disableSleepIdleTimeout, bool disableDisplayIdleTimeout)
        {
            this.logger.Info("Applying power management settings...");
            // Runs under the caller's identity, and GetResult blocks this thread until the work
            // finishes.
            return ImpersonationHelper.RunImpersonatedAsCallerAsync<PowerManagementSetting[]>(impersonatedUserAccess =>
            {
                // Each flag sets its timeout to 0. Flags left false leave those timeouts
                // untouched, but settings staged earlier on the instance are still applied.
                if(disableHibernateIdleTimeout)
                {
                    this.powerManagement.Set(PowerManagementSetting.Timeout_AcHibernate, 0);
                }

                if(disableSleepIdleTimeout)
                {
                    this.powerManagement.Set(PowerManagementSetting.Timeout_AcSleep, 0);
                }
                if(disableDisplayIdleTimeout)
                {
                    this.powerManagement.Set(PowerManagementSetting.Timeout_BatteryDisplay, 0);
                }

                // Returns the settings that failed, and each one is logged. An empty array means
                // every staged setting was applied.
                PowerManagementSetting[] errors = this.powerManagement.Apply();
                foreach (PowerManagementSetting error in errors)
                {
                    this.logger.Error($"Power management settings setting failed for {error}");
                }

                return errors;
            }).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public PowerManagementSetting[] RestorePowerManagementSettings()
        {
            this.logger.Info("Restoring power management settings...");
            return ImpersonationHelper.RunImpersonatedAsCallerAsync<PowerManagementSetting[]>(impersonatedUserAccess =>
            {
                // Revoke acts on the same instance that Apply used, so a restore follows an
                // earlier apply on this object.
                PowerManagementSetting[] errors = this.powerManagement.Revoke();
                foreach (PowerManagementSetting error in errors)
                {
                    this.logger.Error($"Power management revoke setting failed for {error}");
                }

                return errors;
            }).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads the user's shell string through serviceUsers and maps it with the same exact path
        /// comparison as the machine-level lookup.
        /// </summary>
        public Task<ShellType> GetShellReplacement(UserCredentials userCredentials)
        {
            this.logger.Info($"Get shell replacement for credentials:\r\n{userCredentials}");
            return this.serviceUsers.GetSystemShell(userCredentials)
                .ContinueWith(task => this.GetShellTypeValue(task.Result));
        }

        /// <inheritdoc />
        public Task SetShellReplacement(UserCredentials userCredentials, ShellType shellType)
        {
            // Explorer is passed as null rather than "explorer.exe". Any type other than the two
            // known ones throws before anything is logged or written.
            string shell = shellType == ShellType.WindowsExplorerShell ? null : this.GetLocalizedShellForMachine(shellType);
            this.logger.Info($"Set user shell replacement for credentials:\r\n{userCredentials}\r\nto {shell}");
            return this.serviceUsers.SetSystemShell(userCredentials, shell);
        }

        public void SetShellReplacementForMachine(ShellType shellType)
        {
            string localizedShellName = this.GetLocalizedShellForMachine(shellType);
            // This value is used only for the log message.
            string shellReplacement = string.IsNullOrEmpty(localizedShellName) ? "explorer.exe" : localizedShellName;
            this.logger.Info("Set machine shell replacement to " + shellReplacement);
            using RegistryKey hklmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey regKey = hklmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true);
            // Writes explorer.exe or the quoted GarmeVan path to the machine-wide Shell value.
            regKey.SetValue("Shell", localizedShellName, RegistryValueKind.String);
        }

        /// <inheritdoc />
        public void Shutdown()
        {
            this.logger.Info("Shutdown machine...");
            if (TokenUtils.GrantPrivilege("SeShutdownPrivilege"))
            {
                // Shutdown
                AdvApi32.InitiateSystemShutdownEx(null, null,
                    0, true, false, SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
            }
        }

        /// <inheritdoc />
        public void StartService(string serviceName)
        {
            using MultiDisposable<ServiceController> services = ServiceController.GetServices().ToMultiDisposable();
            // The match is an exact, case-sensitive comparison on ServiceName. All enumerated
            // controllers are disposed when the using ends.
            ServiceController service = services.FirstOrDefault(s => s.ServiceName == serviceName);
            if (service == null)
            {
                // An unknown service name is ignored without logging.
                return;
            }

            // Only a Stopped service is started. Running, paused or pending states are left alone,
            // and Start does not wait for the service to come up.
            if (service.Status == ServiceControllerStatus.Stopped)
            {
                service.Start();
            }
        }

        /// <summary>
        /// Maps a ShellType to the string written as a shell value. Both SetShellReplacement
        /// methods use it.
        /// </summary>
        private string GetLocalizedShellForMachine(ShellType shell)
        {
            switch (shell)
            {
                case ShellType.WindowsExplorerShell:
                    return @"explorer.exe";

                case ShellType.GarmeVanShell:
                    return this.defaultSystemReplacementShell;

                default:
                    // Reached for any enum value other than the two handled above.
                    throw new ArgumentOutOfRangeException("Unknown ShellType: ");
            }
        }

        private ShellType GetShellTypeValue(string shellReplacement)
        {
            var shellType = ShellType.WindowsExplorerShell;
            // Because this is an exact string comparison, an unquoted path or a different
            // directory gives WindowsExplorerShell.
            if (shellReplacement == this.defaultSystemReplacementShell)
            {
                shellType = ShellType.GarmeVanShell;
            }

            return shellType;
        }

        /// <inheritdoc />
        public IRegistryKey GetRegistryKey(string path, bool elevated = false)
        {
            GarmeVanServiceRegistryKey registryKey = new GarmeVanServiceRegistryKey(path, elevated);
            // Returns null when the key does not exist, so callers must check before use.
            return !registryKey.Exists ? null : registryKey;
        }
    }
}
