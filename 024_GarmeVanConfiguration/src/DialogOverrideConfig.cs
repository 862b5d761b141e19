/*
 * Wraps a single DialogHtmlConfig, which stays null until assigned.
 */
namespace GarmeVan.Configuration
{
    public class DialogOverrideConfig
    {
        public DialogHtmlConfig Html { get; set; }
    }
}
