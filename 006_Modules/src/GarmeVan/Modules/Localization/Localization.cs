/*
 * Resolves text ids to localized strings and manages the string tables that supply them. GetString
 * searches the named in-memory string maps first and falls back to the system texts table. Every
 * loaded table, the system texts included, is kept on one locale: setting CurrentLanguage switches
 * them all, and LoadStringTable aligns a new table before adding it. A single lock guards both the
 * maps and the tables. When a table falls back to its default locale for a string, a warning is
 * logged, but only if LogFallbackLanguageUsed is on.
 */
namespace GarmeVan.Modules.Localization
{
    using Contracts.Environment;
    using Contracts.Localization;
    using Contracts.Logger;
    using JsonRPC;
    using GarmeVan.Common;
    using GarmeVan.Common.Configuration;
    using GarmeVan.Common.StringTable;
    using GarmeVan.Configuration;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using LogLevel = Common.Contracts.Logger.LogLevel;


    public class Localization : ILocalization
    {
        /// <summary>
        /// Named maps of id to text, replaced or removed as whole maps; GetString returns the hit
        /// from the first map that holds the id.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, string>> stringMaps = new Dictionary<string, Dictionary<string, string>>();
        internal readonly IEnvironment environment;
        internal readonly ILogger logger;
        private readonly IMessageHandler messageHandler;
        /// <summary>
        /// Tables keyed by name; the system texts table is added here by the constructor, so its
        /// name is always taken.
        /// </summary>
        readonly Dictionary<string, LoadedStringTable> loadedStringTables = new Dictionary<string, LoadedStringTable>();
        private readonly LoadedStringTable systemTexts;
        /// <summary>
        /// Guards stringMaps and loadedStringTables, which are read and changed from several public
        /// members.
        /// </summary>
        readonly object lockObject = new object();
        readonly CLDR cldr;
        private bool logFallbackLanguageUsed;
        private bool logStringNotFound;
        private LanguageChangedEventHandler languageChangedEventHandler;
        private LocalizationChangedEventHandler localizationChangedEventHandler;
        private string fallbackLanguage;
        private string[] availableLanguages;

        public Localization(ILogger logger, IEnvironment environment, IMessageHandler messageHandler)
        {
            this.environment = environment;
            this.logger = logger;
            cldr = new CLDR(environment.Expand($@"%{WellKnownEnvironmentVariables.garmeVanFolder}%\cldr"));
            AvailableLanguages = Array.Empty<string>();
            FallbackLanguage = "#CurrentCulture#";
            this.messageHandler = messageHandler;
            environment.RegisterVariableHandler(new LocalizedVariableHandler(this));
            // The system texts table is built directly rather than through LoadStringTable, so it
            // gets its own fallback handler and no SelectLocale call at construction.
            systemTexts = new LoadedStringTable(this, @"%GarmeVanFolder%\Config\Script\Strings\de_systemTexts.xml", @"SystemTexts");
            systemTexts.DefaultLocaleUsedForString += SystemTexts_DefaultLocaleUsedForString;
            loadedStringTables.Add(systemTexts.Name, systemTexts);
            if (messageHandler != null)
                messageHandler.RegisterInstance(systemTexts);
        }

        public void ApplyGarmeVanConfiguration(GarmeVanConfig garmeVanConfig)
        {
            systemTexts.AddLocalesFromConfiguration(garmeVanConfig.Ui.Language.AdditionalStrings);
            // Each logging flag turns on if the configuration asks for it or if
            // RegistryAccess.IsBeta is true.
            LogFallbackLanguageUsed = garmeVanConfig.Ui.Language.LogFallbackLanguageUsed || RegistryAccess.IsBeta;
            LogStringNotFound = garmeVanConfig.Ui.Language.LogStringNotFound || RegistryAccess.IsBeta;
        }

        public bool LogFallbackLanguageUsed { get => logFallbackLanguageUsed; set => logFallbackLanguageUsed = value; }
        public bool LogStringNotFound { get => logStringNotFound; set => logStringNotFound = value; }

        public event LanguageChangedEventHandler LanguageChanged
        {
            add => languageChangedEventHandler += value;
            remove => languageChangedEventHandler -= value;
        }

        public event LocalizationChangedEventHandler Changed
        {
            add => localizationChangedEventHandler += value;
            remove => localizationChangedEventHandler -= value;
        }

        public string FallbackLanguage { get => fallbackLanguage; set => fallbackLanguage = value; }

        public string CurrentLanguage
        {
            get => systemTexts.GetCurrentLocale();
            // Every table is switched under the lock; LanguageChanged is then raised outside the
            // lock with the locale that system texts reports after the switch.
            set
            {
                lock (lockObject)
                    foreach (var stringTable in loadedStringTables.Values)
                        stringTable.SelectLocale(value);
                languageChangedEventHandler?.Invoke(CurrentLanguage);
            }
        }

        public string[] AvailableLanguages { get => availableLanguages; set => availableLanguages = value; }
        public ILoadedStringTable[] LoadedStringTables { get { lock (lockObject) return loadedStringTables.Values.ToArray(); } }

        public string SystemLanguage => CultureInfo.CurrentCulture.Name;

        /// <summary>
        /// Null options become defaults, and the "#CurrentCulture#" marker is replaced on the
        /// options object itself by SystemLanguage (for example "de-DE"). A hit in a string map
        /// wins; otherwise the system texts table answers.
        /// </summary>
        public string GetString(string id, GetStringOptions options)
        {
            options = options ?? new GetStringOptions();

            if (options.LanguageCode == "#CurrentCulture#")
                options.LanguageCode = SystemLanguage;

            lock (lockObject)
            {
                string value;
                if (GetIdInStringMaps(id, options, out value))
                    return value;

                return systemTexts.GetString(id, options);
            }
        }

        /// <summary>
        /// In ignore-case mode each map is scanned linearly; if nothing matches, FirstOrDefault
        /// yields a default pair whose Value is null, which counts as a miss. Only a found value is
        /// expanded.
        /// </summary>
        private bool GetIdInStringMaps(string id, GetStringOptions options, out string value)
        {
            value = null;
            foreach (var stringMap in stringMaps.Values)
            {
                if (options.IgnoreCase)
                    value = stringMap.FirstOrDefault(kv => string.Equals(kv.Key, id, StringComparison.OrdinalIgnoreCase)).Value;
                else
                    stringMap.TryGetValue(id, out value);

                if (value != null)
                {
                    if (options.AutoExpand)
                        value = environment.Expand(value, new ExpandOptions { StringOptions = options });

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A name already loaded returns the earlier table even if fileName differs. A new table is
        /// set to CurrentLanguage before it is added, so it matches the tables already loaded.
        /// </summary>
        public ILoadedStringTable LoadStringTable(string fileName, string name)
        {
            LoadedStringTable stringTable;
            lock (lockObject)
            {
                if (loadedStringTables.TryGetValue(name, out stringTable))
                    return stringTable;

                stringTable = new LoadedStringTable(this, fileName, name);
                // The lambda captures this table, so fallback warnings carry its name.
                stringTable.DefaultLocaleUsedForString += (unit, id) =>
                {
                    DefaultLocaleUsedForString(unit, id, stringTable);
                };
                stringTable.SelectLocale(CurrentLanguage);
                loadedStringTables.Add(name, stringTable);
                messageHandler?.RegisterInstance(stringTable);
                return stringTable;
            }
        }

        public ILoadedStringTable GetStringTable(string name)
        {
            lock (lockObject)
            {
                if (loadedStringTables.TryGetValue(name, out var value))
                    return value;

                return null;
            }
        }

        /// <summary>
        /// A map of the same name is replaced outright, and Changed is raised while the lock is
        /// still held.
        /// </summary>
        public void SetStringMap(Dictionary<string, string> stringMap, string mapName)
        {
            lock (lockObject)
            {
                stringMaps[mapName] = stringMap;
                localizationChangedEventHandler?.Invoke();
            }
        }

        public void RemoveStringMap(string mapName)
        {
            lock (lockObject)
            {
                // Changed is raised only when a map was actually removed.
                if (!stringMaps.Remove(mapName))
                    return;
                localizationChangedEventHandler?.Invoke();
            }
        }

        public Dictionary<string, string> GetStringMap(string mapName)
        {
            lock (lockObject)
            {
                stringMaps.TryGetValue(mapName, out var stringMap);
                return stringMap;
            }
        }

        /// <summary>
        /// Each id is prefixed with its table name; for example, id "Ok" in table "SystemTexts"
        /// gives "SystemTexts@Ok".
        /// </summary>
        public string[] UsedStringIds { get { lock (lockObject) return loadedStringTables.SelectMany(a => a.Value.UsedStringIds.Select(b => a.Key + "@" + b)).ToArray(); } }

        public string[] UnusedStringIds { get { lock (lockObject) return loadedStringTables.SelectMany(a => a.Value.UnusedStringIds.Select(b => a.Key + "@" + b)).ToArray(); } }

        public PlainCultureInfo GetCulture(string languageCode)
        {
            return new PlainCultureInfo(CultureInfo.GetCultureInfo(languageCode));
        }

        public string ReplaceCldrSymbols(string input, string languageCode = null)
        {
            // A null language code falls back to CurrentLanguage.
            return cldr.ReplaceSymbols(input, languageCode ?? CurrentLanguage);
        }

        private void DefaultLocaleUsedForString(string unit, string id, LoadedStringTable stringTable)
        {
            // This one id is never reported, and nothing is logged unless LogFallbackLanguageUsed
            // is set.
            if (id == ("DeviceCapabilities@ScreenSizeDiagonal") || !LogFallbackLanguageUsed)
                return;

            // For locale "de-AT" the short code "de" differs, so the message shows "de/de-AT"; for
            // locale "de" both are equal and it shows only "de".
            var shortLanguageCode = stringTable.ReadCurrentLocale().Split('-')[0];
            if (stringTable.ReadCurrentLocale() == shortLanguageCode)
                logger.Warn($@"Fallback {unit} used for text ""{stringTable.Name}@{id}"" and loaded language {stringTable.ReadCurrentLocale()}");
            else
                logger.Warn($@"Fallback {unit} used for text ""{stringTable.Name}@{id}"" and loaded language {shortLanguageCode}/{stringTable.ReadCurrentLocale()}");
        }

        private void SystemTexts_DefaultLocaleUsedForString(string unit, string id)
        {
            DefaultLocaleUsedForString(unit, id, systemTexts);
        }
    }
}
