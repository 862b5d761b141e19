/*
 * Lists the hour cycles H11, H12, H23 and H24, or following the locale.
 */
namespace GarmeVan.Configuration
{


    public enum ClockHourCycle
    {
        H11,
        H12,
        H23,
        H24,
        UseLocale
    }
}
