namespace GarmeVan.Common
{
    public static class Constants
    {
        /// <summary>Language code of the product's base language (039, 036 LanguageCode.English).</summary>
        public const string LanguageCodeEnUs = "en-US";

        /// <summary>The product's data folder as an environment variable, expanded by the caller (006 screen-reader launchers).</summary>
        public const string GarmeVanFolder = "%GarmeVanFolder%";
    }
}
