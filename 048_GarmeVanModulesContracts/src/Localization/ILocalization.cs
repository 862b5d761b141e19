/*
 * Localization service covering current, fallback and system languages, string lookup, string
 * tables loaded and addressed by name, named string maps, lists of used and unused string ids,
 * culture data and CLDR symbol replacement.
 */
namespace GarmeVan.Modules.Contracts.Localization
{
    using JsonRPC;
    using System.Collections.Generic;

    [RPC("garmeVan.localization")]
    public interface ILocalization
    {
        [RPC]
        string CurrentLanguage { get; set; }

        [RPC]
        string FallbackLanguage { get; set; }

        [RPC]
        string SystemLanguage { get; }

        [RPC]
        string[] AvailableLanguages { get; set; }

        [RPC]
        event LanguageChangedEventHandler LanguageChanged;

        [RPC]
        event LocalizationChangedEventHandler Changed;

        [RPC]
        string GetString(string id, GetStringOptions options = null);

        /// <summary>
        /// LoadStringTable takes a file name plus a separate table name; GetStringTable later finds
        /// a table by that name, and LoadedStringTables lists every loaded table.
        /// </summary>
        [RPC]
        ILoadedStringTable LoadStringTable(string filename, string name);

        [RPC]
        ILoadedStringTable[] LoadedStringTables { get; }

        [RPC]
        ILoadedStringTable GetStringTable(string name);

        /// <summary>
        /// String maps are stored and removed by mapName, and GetStringMap uses the same name to
        /// read a map back.
        /// </summary>
        [RPC]
        void SetStringMap(
            Dictionary<string, string> stringMap,
            string mapName);

        [RPC]
        void RemoveStringMap(string mapName);

        [RPC]
        Dictionary<string, string> GetStringMap(string mapName);

        [RPC]
        string[] UsedStringIds { get; }

        [RPC]
        string[] UnusedStringIds { get; }

        [RPC]
        PlainCultureInfo GetCulture(string languageCode);

        [RPC]
        string ReplaceCldrSymbols(string input, string languageCode = null);
    }

    public delegate void LanguageChangedEventHandler(string language);
    public delegate void LocalizationChangedEventHandler();
}
