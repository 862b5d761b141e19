/*
 * Lookup options with a language code and case flag; AutoExpand and LogWhenNotFound default to
 * true.
 */
namespace GarmeVan.Modules.Contracts.Localization
{
    public class GetStringOptions
    {
        public string LanguageCode;
        public bool IgnoreCase;
        public bool AutoExpand = true;
        public bool LogWhenNotFound = true;
    }
}
