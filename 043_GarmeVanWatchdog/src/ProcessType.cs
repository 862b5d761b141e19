/*
 * Classifies a watched process as main, indirect or child.
 */
namespace GarmeVan.Watchdog
{
    public enum ProcessType
    {
        Main                = 0,
        Indirect            = 1,
        Child               = 2
    }
}
