/*
 * Lists how one clock element shows, from hidden to long or two-digit form.
 */
namespace GarmeVan.Configuration
{


    public enum ClockElementMode
    {
        Hide,
        Long,
        Numeric,
        Short,
        TwoDigits
    }
}
