/*
 * Monitor references: None is 0, Primary 1, and Screen1 to Screen4 are 2 to 5.
 */
namespace GarmeVan.Configuration
{
    public enum MonitorReference
    {
        None,
        Primary,
        Screen1,
        Screen2,
        Screen3,
        Screen4
    }
}
