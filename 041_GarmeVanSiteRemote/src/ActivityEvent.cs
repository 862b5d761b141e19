namespace GarmeVan.SiteRemote;

public enum ActivityEvent
{
    SystemMin1 = 0, // system log range marker (must be non-negative).

    Boot            = 0,
    Reboot          = 1,
    Shutdown        = 2,
    StandBy         = 3,
    StandByResume   = 4,
    Crashed         = 5,
    MonitorOn       = 6,
    MonitorOff      = 7,

    SystemMax1      = 7, // system log range marker.

    UserMin         = 10, // user log range marker.

    UserLogon       = 10,
    UserLogoff      = 11,
    UserUnlock      = 12,
    UserLock        = 13,
    UserIdle        = 14,
    UserIdleResumed = 15,
    UserLogonRemotely = 16,
    UserLogoffRemotely = 17,

    UserMax         = 17, // user log range marker.

    AppMin          = 20, // application log range marker.

    AppStarted      = 20,
    AppClosed       = 21,
    AppIdle         = 22,
    AppIdleResumed  = 23,
    AppCrashed      = 24,

    AppMax          = 24, // application log range marker.

     SystemMin2      = 30,

     MaintenanceModeStarted = 30,
     MaintenanceModeStopped = 31,
     EmergencyModeStarted = 32,
     EmergencyModeStopped = 33,

     SystemMax2      = 33,

     IdleStarted,
     IdleEnded,
     RightsAvailable,
     RightsBlocked,
     NoSupport,
     LocalActive,
     NoUserSelected,
     PasswordsMismatch,
     ApplicationClosing,
     ApplicationRestarting,
            
}
