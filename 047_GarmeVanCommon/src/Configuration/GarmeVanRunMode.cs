namespace GarmeVan.Common.Configuration
{
    public enum GarmeVanRunMode
    {
        Default,
        Manual,
        Admin,
        Maintenance,
        Presentation,
        Silent,
        Service,
        System,
        AllUsers,
        GarmeVanUser,
        GarmeVanShell,
        RunOnce,
        RunOnActiveSession,
        RunOnGarmeVanSession
    }
}
