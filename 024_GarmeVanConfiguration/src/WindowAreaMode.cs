/*
 * Window area modes; the default value 0 is UseAreaName, and UseRawArea is 1.
 */
namespace GarmeVan.Configuration
{
    public enum WindowAreaMode
    {
        UseAreaName,
        UseRawArea
    }
}
