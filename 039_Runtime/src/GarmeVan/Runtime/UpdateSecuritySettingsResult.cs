/*
 * Outcome of updating security settings: applied as is, needs a restart, or failed.
 */
namespace GarmeVan.Runtime
{
    public enum UpdateSecuritySettingsResult
    {
        NoRestartNeeded,
        RestartNeeded,
        Error
    }
}
