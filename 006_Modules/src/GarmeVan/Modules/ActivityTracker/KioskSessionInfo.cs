namespace GarmeVan.Modules.ActivityTracker
{
    /// <summary>The parameters of the kiosk-session log entries the activity tracker writes.</summary>
    public static class KioskSessionInfo
    {
        public static class Keys
        {
            public const string ActiveTime = nameof(ActiveTime);
            public const string SessionId = nameof(SessionId);
        }
    }

    /// <summary>The facilities of the activity tracker's log entries.</summary>
    public static class LogCode
    {
        public const string KioskSessionInfo = nameof(KioskSessionInfo);
    }
}
