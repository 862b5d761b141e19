/*
 * User agent modification choices; the default value 0 is AppendGarmeVan, not the member named
 * Default.
 */
namespace GarmeVan.Configuration
{
    public enum UserAgentModificationType
    {
        AppendGarmeVan,
        Custom,
        Default
    }
}
