/*
 * Device start modes; the default value 0 is AutomaticAndFailOnError, not Manual.
 */
namespace GarmeVan.Configuration
{
    public enum DeviceStartMode
    {
        AutomaticAndFailOnError,
        AutomaticAndIgnoreErrors,
        Manual
    }
}
