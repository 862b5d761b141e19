/*
 * Task day choices in alphabetical order, so the numbers differ from DayOfWeek: Daily is 0, Monday
 * 2.
 */
namespace GarmeVan.Configuration
{
    public enum MaintenanceTaskDay
    {
        Daily,
        Friday,
        Monday,
        Never,
        Saturday,
        Sunday,
        Thursday,
        Tuesday,
        Wednesday,
        Weekdays,
        Weekend
    }
}
