/*
 * Log levels in alphabetical order, so the numbers (Error 0 to Warning 4) do not follow severity.
 */
namespace GarmeVan.Configuration
{
    public enum ContentSectionLogLevel
    {
        Error,
        Info,
        None,
        Verbose,
        Warning
    }
}
