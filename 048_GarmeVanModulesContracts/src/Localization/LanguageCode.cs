namespace GarmeVan.Modules.Contracts.Localization
{
    /// <summary>Language codes callers ask string tables for (<see cref="GetStringOptions.LanguageCode"/>).</summary>
    public static class LanguageCode
    {
        public const string English = "en-US";
    }
}
