/*
 * Behaviors for disabled printing; the default value 0 is CancelPrintDialogs.
 */
namespace GarmeVan.Configuration
{
    public enum DisabledPrintingBehavior
    {
        CancelPrintDialogs,
        CancelPrintJobs,
        StopWhileNotInDemoMode
    }
}
