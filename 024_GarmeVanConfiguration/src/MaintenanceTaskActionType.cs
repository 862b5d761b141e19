/*
 * Maintenance task actions in alphabetical order, numbered from DisplaysOff 0 to WakeUp 7.
 */
namespace GarmeVan.Configuration
{
    public enum MaintenanceTaskActionType
    {
        DisplaysOff,
        DisplaysOn,
        Restart,
        SetBrightness,
        SetVolume,
        Shutdown,
        Sleep,
        WakeUp
    }
}
