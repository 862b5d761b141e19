/*
 * Reads and writes how the machine starts up: automatic logon, keyboard blocking at startup,
 * emergency key combinations, and which shell runs for the dedicated user and for the whole
 * machine. CurrentStartupSettings rebuilds a settings object from the system, keyboard driver and
 * runtime run mode. ApplyStartupSettingsAsync checks credentials before changing anything, then
 * writes autologon, keyboard, shells and finally the run mode. RemoveStartupSettingsAsync restores
 * the Explorer shell and turns off startup blocking and autologon, leaving the run mode as it is.
 */
using GarmeVan.Common.Contracts.Service;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceStartup : IGarmeVanServiceStartup
    {
        private readonly Common.FileSystem.IFileSystem fileSystem;

        private readonly IGarmeVanServiceLogger logger;

        private readonly IGarmeVanServiceRuntime runtime;

        private readonly IGarmeVanServiceSystem system;

        private readonly IGarmeVanServiceUsers users;

        private readonly IGarmeVanServiceKeyboardDriver keyboardDriver;

        public GarmeVanServiceStartup(Common.FileSystem.IFileSystem fileSystem, IGarmeVanServiceLogger logger, IGarmeVanServiceUsers users, IGarmeVanServiceSystem system, IGarmeVanServiceRuntime runtime, IGarmeVanServiceKeyboardDriver keyboardDriver)
        {
            this.fileSystem = fileSystem;
            this.logger = logger;
            this.users = users;
            this.system = system;
            this.runtime = runtime;
            this.keyboardDriver = keyboardDriver;
        }

        /// <summary>
        /// Returns the current startup settings from the system.
        /// </summary>
        public StartupSettings CurrentStartupSettings => new StartupSettings
        {
            AutoLogon = system.IsAutoLogonActive,
            AutoLogonCredentials = system.AutoLogonUserCredentials,
            EmergencyKeyCombos = keyboardDriver.EmergencyKeyCombos,
            FullKeyboardBlockOnStartup = keyboardDriver.IsFullKeyboardBlockOnStartup,
            ShellReplacement = runtime.RunMode == Common.Configuration.GarmeVanRunMode.GarmeVanShell || runtime.RunMode == Common.Configuration.GarmeVanRunMode.Service,
            ShellReplacementForSkUserOnly = runtime.RunMode == Common.Configuration.GarmeVanRunMode.GarmeVanShell,
        };

        /// <summary>
        /// Both credential checks come first, so a failed check throws ArgumentException before any
        /// autologon, keyboard or shell setting is written.
        /// </summary>
        public async Task ApplyStartupSettingsAsync(StartupSettings startupSettings)
        {
            var skCredentials = system.GarmeVanUserCredentials;
            startupSettings.EnsureAutologonCredentials(skCredentials);

            // The dedicated account's credentials are checked only when the replacement shell is
            // limited to that account, because only then is the shell set for it.
            if (startupSettings.ShellReplacement && startupSettings.ShellReplacementForSkUserOnly)
            {
                var allowedVerificationResponse = await users.VerifyCredentials(skCredentials).ConfigureAwait(false);
                if(!allowedVerificationResponse.Valid) throw new ArgumentException($@"Failed to verify allowed credentials for the GarmeVan user: {allowedVerificationResponse.InvalidReason}.");
            }

            if (startupSettings.AutoLogon)
            {
                var autoLogonVerificationResponse = await users.VerifyCredentials(startupSettings.AutoLogonCredentials).ConfigureAwait(false);
                if (!autoLogonVerificationResponse.Valid) throw new ArgumentException($@"Failed to verify allowed credentials for the AutoLogon user: {autoLogonVerificationResponse.InvalidReason}.");
            }

            // Register logon information
            if (startupSettings.AutoLogon)
            {
                // Register autologon to be a current configuration
                system.EnableAutoLogon(startupSettings.AutoLogonCredentials);

                // enable blocking if selected other disable
                if (startupSettings.FullKeyboardBlockOnStartup)
                {
                    // Startup keyboard blocking is kept only with autologon; without autologon the
                    // else branch below always disables it, whatever FullKeyboardBlockOnStartup
                    // says.
                    keyboardDriver.EnableFullKeyboardBlockOnStartup();
                }
                else
                {
                    keyboardDriver.DisableFullKeyboardBlockOnStartup();
                }
            }
            else
            {
                // disable autologon if selected
                system.DisableAutoLogon();

                // disable full keybaord block..
                keyboardDriver.DisableFullKeyboardBlockOnStartup();
            }

            // set emergency key combos
            if (startupSettings.EmergencyKeyCombos != null)
            {
                // A null list leaves the driver's current combinations unchanged instead of
                // clearing them.
                keyboardDriver.EmergencyKeyCombos = startupSettings.EmergencyKeyCombos;
            }

            // Register on shell to replace windows one...
            var shellReplacementForSkUserOnly = startupSettings.ShellReplacementForSkUserOnly;

            // Worked cases: replacement on and user-only gives this account GarmeVanShell and the
            // machine Explorer; replacement on and not user-only gives this account Explorer and
            // the machine GarmeVanShell; replacement off gives Explorer to both. With no dedicated
            // credentials, only the machine shell is written.
            if(skCredentials != null) await system.SetShellReplacement(skCredentials, (!startupSettings.ShellReplacement || !shellReplacementForSkUserOnly) ? Common.Contracts.Service.ShellType.WindowsExplorerShell : Common.Contracts.Service.ShellType.GarmeVanShell);

            system.SetShellReplacementForMachine((!startupSettings.ShellReplacement || shellReplacementForSkUserOnly) ? Common.Contracts.Service.ShellType.WindowsExplorerShell : Common.Contracts.Service.ShellType.GarmeVanShell);

            // The run mode is what CurrentStartupSettings reads back: GarmeVanShell maps to
            // replacement for the user only, Service to machine-wide replacement, and Maintenance
            // to no replacement, so applying and then reading the flags returns the same pair.
            if (startupSettings.ShellReplacement)
            {
                if (shellReplacementForSkUserOnly)
                {
                    runtime.RunMode = Common.Configuration.GarmeVanRunMode.GarmeVanShell;
                }
                else
                {
                    runtime.RunMode = Common.Configuration.GarmeVanRunMode.Service;
                }
            }
            else
            {
                runtime.RunMode = Common.Configuration.GarmeVanRunMode.Maintenance;
            }
        }

        /// <summary>
        /// Undoes the startup changes without touching the run mode; the keyboard call is made only
        /// while the driver reports itself active.
        /// </summary>
        public async Task RemoveStartupSettingsAsync()
        {
            if (keyboardDriver.IsGarmeVanDriverActive) keyboardDriver.DisableFullKeyboardBlockOnStartup();

            var userCredentials = system.GarmeVanUserCredentials;
            // The per-user shell is reset only when dedicated credentials exist, while the machine
            // shell below is always reset to Explorer.
            if(userCredentials != null) await system.SetShellReplacement(userCredentials, ShellType.WindowsExplorerShell).ConfigureAwait(false);
            system.SetShellReplacementForMachine(ShellType.WindowsExplorerShell);
            if (system.IsAutoLogonActive) system.DisableAutoLogon();
        }
    }
}
