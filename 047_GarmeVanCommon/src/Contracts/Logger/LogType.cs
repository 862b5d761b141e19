namespace GarmeVan.Common.Contracts.Logger
{
    public enum LogType
    {
        GarmeVanGeneric = 1000,
        GarmeVanStarted = 1001,
        GarmeVanClosed = 1002,
        GarmeVanCrashed = 1003,
        Navigation = 1004,
        FrameNavigation = 1005,
        SessionEnd = 1006,
        SessionBegin = 1007,
        Printer = 1008,
        StandBy = 1016,
        StandByResume = 1017,
        MonitorOff = 1018,
        MonitorOn = 1019,
        EmergencyModeStarted = 1024,
        EmergencyModeStopped = 1025,
        MaintenanceModeStarted = 1026,
        MaintenanceModeStopped = 1027,
        SiteCoachGeneric = 3000,
        ContentPlayerReady = 8011
    }
}
