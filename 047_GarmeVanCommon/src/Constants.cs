namespace GarmeVan.Common
{
    public static class Constants
    {
        /// <summary>Language code of the product's base language (039, 036 LanguageCode.English).</summary>
        public const string LanguageCodeEnUs = "en-US";
    }
}
