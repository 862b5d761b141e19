/*
 * Idle is declared first, so it is the zero value that a field left at its default holds.
 */
namespace GarmeVan.Modules.ActivityTracker
{
    public enum ActivityState
    {
        Idle,
        Active
    }
}
