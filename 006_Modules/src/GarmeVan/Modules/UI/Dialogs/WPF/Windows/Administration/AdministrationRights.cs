/*
 * Works out once, at construction, which actions the administration dialog allows, and keeps them
 * as read-only flags. The rights come either from a login level plus the secondary password
 * settings, or from an array of remote user right flags. Both constructors first check whether the
 * service runs in Admin or System mode, and that check decides between the plain and "reset and"
 * versions of exit and log off. The category properties then OR groups of flags together, so
 * callers can test whether a group, or anything at all, is available.
 */
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.SiteRemote;
using System;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
    public class AdministrationRights
    {
        private readonly string _userName;
        private readonly bool _isOfflineUser;
        private readonly bool _canExitGarmeVan;
        private readonly bool _canTurnOffComputer;
        private readonly bool _canRestartComputer;
        private readonly bool _canLogOffUser;
        private readonly bool _canShowDebugWindow;
        private readonly bool _canShowCurrentLogFiles;
        private readonly bool _canShowWindowsLogs;
        private readonly bool _canRunCommandPrompt;
        private readonly bool _canRunTaskManager;
        private readonly bool _canRunSystemConfigurator;

        /// <summary>
        /// Only Normal and Restricted grant anything in the login-level constructor; Failed, or any
        /// other value, leaves every flag false.
        /// </summary>
        public enum GarmeVanLoginLevel : int
        {
            // Do not change numerical order!
            Failed = 0,
            Normal = 1,
            Restricted = 2
        }

        /// <summary>
        /// Sets rights from a login level: Normal grants nearly everything, and Restricted grants
        /// only what the secondary password settings allow.
        /// </summary>
        public AdministrationRights(IRuntime runtime, IGarmeVanServiceRuntime serviceRuntime, GarmeVanConfig config, GarmeVanLoginLevel loginLevel, string userName, bool isOfflineUser)
        {
            _userName = userName;
            _isOfflineUser = isOfflineUser;

            var isUserAdmin = IsUserAdmin(serviceRuntime);

            if (loginLevel == GarmeVanLoginLevel.Normal)
            {
                _canTurnOffComputer = true;
                _canRestartComputer = true;
                _canLogOffUser = true;
                _canShowDebugWindow = true;
                _canShowCurrentLogFiles = true;
                _canShowWindowsLogs = true;
                _canRunCommandPrompt = true;
                _canRunTaskManager = true;
                _canRunSystemConfigurator = true;
                // The exit pair is split on admin mode, so for Normal exactly one of
                // reset-and-exit and plain exit is true. Log off stays true either way, and
                // reset-and-log-off is added only in admin mode.
                _canResetAndExitGarmeVan = isUserAdmin;
                _canExitGarmeVan = !isUserAdmin;
                _canResetAndLogOffUser = isUserAdmin;
            }
            else if (loginLevel == GarmeVanLoginLevel.Restricted)
            {
                // Restricted never enables the debug, log or program flags, so they keep their
                // default of false.
                var secondaryPasswordConfig = config.Security.Password.SecondaryPassword;

                // For example, with ExitGarmeVan enabled in admin mode, reset-and-exit becomes
                // true and plain exit false; with ExitGarmeVan disabled, both are false whatever
                // the mode.
                _canExitGarmeVan = secondaryPasswordConfig.ExitGarmeVan && !isUserAdmin;
                _canResetAndExitGarmeVan = secondaryPasswordConfig.ExitGarmeVan && isUserAdmin;
                _canResetAndLogOffUser = secondaryPasswordConfig.LogOffUser && isUserAdmin;
                // Plain log off follows the setting alone, while reset-and-log-off above also
                // requires admin mode.
                _canLogOffUser = secondaryPasswordConfig.LogOffUser;
                _canTurnOffComputer = secondaryPasswordConfig.TurnOffComputer;
                _canRestartComputer = secondaryPasswordConfig.RestartComputer;
            }
        }

        /// <summary>
        /// Sets rights from remote user right entries. Each entry can only add rights, and the exit
        /// and log-off assignments give the same values for every matching entry, so the order of
        /// entries does not matter.
        /// </summary>
        public AdministrationRights(IRuntime runtime, IGarmeVanServiceRuntime serviceRuntime, SiteRemoteUserRights[] siteRemoteUserRights, string userName, bool isOfflineUser)
        {
            _userName = userName;
            _isOfflineUser = isOfflineUser;

            var isUserAdmin = IsUserAdmin(serviceRuntime);

            // A null array is treated as empty, which leaves every flag false.
            siteRemoteUserRights = siteRemoteUserRights ?? Array.Empty<SiteRemoteUserRights>();
            foreach (var rights in siteRemoteUserRights)
            {
                // HasFlag tests bits, so one entry that combines several rights can run several of
                // the blocks below.
                if (rights.HasFlag(SiteRemoteUserRights.CanExitAndLogOff))
                {
                    _canLogOffUser = true;
                    // Reset-and-log-off also requires that the runtime is not in emergency mode,
                    // while reset-and-exit only checks admin mode.
                    _canResetAndLogOffUser = (!runtime.IsEmergencyMode) && isUserAdmin;
                    _canExitGarmeVan = !isUserAdmin;
                    _canResetAndExitGarmeVan = isUserAdmin;
                }

                // Admin menu access unlocks restart, shutdown, the debug window, the command
                // prompt and the task manager, but not log reading or the system configurator.
                if (rights.HasFlag(SiteRemoteUserRights.CanAccessAdminMenu))
                {
                    _canRestartComputer = true;
                    _canTurnOffComputer = true;
                    _canShowDebugWindow = true;
                    _canRunCommandPrompt = true;
                    _canRunTaskManager = true;
                }

                if (rights.HasFlag(SiteRemoteUserRights.CanReadAllLogs))
                {
                    _canShowCurrentLogFiles = true;
                    _canShowWindowsLogs = true;
                }

                // CanViewPasswords is the only remote right that enables the system configurator.
                if (rights.HasFlag(SiteRemoteUserRights.CanViewPasswords))
                {
                    _canRunSystemConfigurator = true;
                }
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
        }

        public bool IsOfflineUser
        {
            get
            {
                return _isOfflineUser;
            }
        }

        /// <summary>
        /// True when any exit or log-off flag, plain or reset, is set.
        /// </summary>
        public bool HasAdministrationCategory
        {
            get
            {
                return (CanResetAndExitGarmeVan || CanExitGarmeVan || CanLogOffUser || CanResetAndLogOffUser);
            }
        }

        /// <summary>
        /// Each HasNo property is the exact negation of its Has counterpart.
        /// </summary>
        public bool HasNoAdministrationCategory
        {
            get
            {
                return !HasAdministrationCategory;
            }
        }

        public bool HasWindowsCategory
        {
            get
            {
                return (CanTurnOffComputer || CanRestartComputer);
            }
        }

        public bool HasNoWindowsCategory
        {
            get
            {
                return !HasWindowsCategory;
            }
        }

        public bool HasLogfilesCategory
        {
            get
            {
                // The debug window counts toward the log files group here, although the remote
                // rights grant it through admin menu access.
                return (CanShowDebugWindow || CanShowCurrentLogFiles || CanShowWindowsLogs);
            }
        }

        public bool HasNoLogfilesCategory
        {
            get
            {
                return !HasLogfilesCategory;
            }
        }

        public bool HasProgramsCategory
        {
            get
            {
                return (CanRunCommandPrompt || CanRunTaskManager || CanRunSystemConfigurator);
            }
        }

        public bool HasNoProgramsCategory
        {
            get
            {
                return !HasProgramsCategory;
            }
        }

        /// <summary>
        /// ORs all twelve action flags; false means the constructor granted nothing, for example
        /// after a Failed login level or an empty rights array.
        /// </summary>
        public bool HasAnyRights
        {
            get
            {
                return (CanExitGarmeVan || CanResetAndExitGarmeVan || CanLogOffUser || CanResetAndLogOffUser || CanTurnOffComputer || CanRestartComputer || CanShowDebugWindow || CanShowCurrentLogFiles || CanShowWindowsLogs || CanRunCommandPrompt || CanRunTaskManager || CanRunSystemConfigurator);
            }
        }

        /// <summary>
        /// Set in both constructors; with the login level, in admin mode; from remote rights, in
        /// admin mode when an entry allows exit and log off.
        /// </summary>
        private readonly bool _canResetAndExitGarmeVan;

        public bool CanExitGarmeVan
        {
            get
            {
                return _canExitGarmeVan;
            }
        }

        public bool CanResetAndExitGarmeVan
        {
            get
            {
                return _canResetAndExitGarmeVan;
            }
        }

        public bool CanTurnOffComputer
        {
            get
            {
                return _canTurnOffComputer;
            }
        }

        public bool CanRestartComputer
        {
            get
            {
                return _canRestartComputer;
            }
        }

        public bool CanLogOffUser
        {
            get
            {
                return _canLogOffUser;
            }
        }

        /// <summary>
        /// Set only in admin mode; from remote rights it also requires that emergency mode is off.
        /// </summary>
        private readonly bool _canResetAndLogOffUser;

        public bool CanResetAndLogOffUser
        {
            get
            {
                return _canResetAndLogOffUser;
            }
        }

        public bool CanShowDebugWindow
        {
            get
            {
                return _canShowDebugWindow;
            }
        }

        public bool CanShowCurrentLogFiles
        {
            get
            {
                return _canShowCurrentLogFiles;
            }
        }

        public bool CanShowWindowsLogs
        {
            get
            {
                return _canShowWindowsLogs;
            }
        }

        public bool CanRunCommandPrompt
        {
            get
            {
                return _canRunCommandPrompt;
            }
        }

        public bool CanRunTaskManager
        {
            get
            {
                return _canRunTaskManager;
            }
        }

        public bool CanRunSystemConfigurator
        {
            get
            {
                return _canRunSystemConfigurator;
            }
        }

        /// <summary>
        /// Both Admin and System run modes count as admin, and any other run mode does not.
        /// </summary>
        private static bool IsUserAdmin(IGarmeVanServiceRuntime serviceRuntime)
        {
            return serviceRuntime.RunMode == GarmeVanRunMode.Admin || serviceRuntime.RunMode == GarmeVanRunMode.System;
        }
    }
}
