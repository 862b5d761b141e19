/*
 * Holds extension directory paths and a non-nullable UseSystemExtensions flag that defaults to
 * false.
 */
namespace GarmeVan.Configuration
{
    public class BrowserExtensionsConfig
    {
        public string[] ExtensionDirectories { get; set; }

        public bool UseSystemExtensions { get; set; }
    }
}
