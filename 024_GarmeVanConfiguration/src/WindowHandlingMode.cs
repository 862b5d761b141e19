/*
 * Window handling modes; the default value 0 is Allow, and Deny is 2.
 */
namespace GarmeVan.Configuration
{
    public enum WindowHandlingMode
    {
        Allow,
        AllowExceptWhenScreensaverIsRunning,
        Deny
    }
}
