namespace GarmeVan.Common
{
    public static class Constants
    {
        /// <summary>Language code of the product's base language (039, 036 LanguageCode.English).</summary>
        public const string LanguageCodeEnUs = "en-US";

        /// <summary>The product's data folder as an environment variable, expanded by the caller (006 screen-reader launchers).</summary>
        public const string GarmeVanFolder = "%GarmeVanFolder%";

        /// <summary>Virtual keyboard layout file: {0} the data-folder macro name, {1} the layout name (006 VirtualKeyboard).</summary>
        public const string VirtualKeyboardLayoutFile = @"@{{{0}}}\VirtualKeyboard\Layouts\{1}.json";
    }
}
