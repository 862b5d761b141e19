/*
 * Relation of a process to the watchdog; None is the zero default.
 */
namespace GarmeVan.Watchdog
{
    public enum WatchdogProcessRelationship
    {
        None = 0,
        Main = 1,
        Child = 2,
        Indirect = 3
    }
}
