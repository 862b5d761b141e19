/*
 * Watchdog lifecycle phases; Exited is zero, so a default state reads as Exited.
 */
namespace GarmeVan.Watchdog
{
    internal enum WatchdogState
    {
        Exited,
        Exiting,
        Starting,
        Started
    }
}
