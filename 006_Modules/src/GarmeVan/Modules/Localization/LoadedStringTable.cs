/*
 * Wraps one string table parsed from XML and adds locale selection, string lookup and merging of
 * configured translations. The owning Localization supplies the logger, the environment, the
 * not-found logging switch and the combined list of available languages used when matching a
 * requested language. Lookups can expand the found text through the environment. The table's
 * default-locale notifications are passed on through this object's own event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonRPC;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.StringTable;
using GarmeVan.Common.StringTable.Serialization;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using StringTable = GarmeVan.Common.StringTable.StringTable;
using Locale = GarmeVan.Common.StringTable.Locale;

namespace GarmeVan.Modules.Localization
{
    public class LoadedStringTable : ILoadedStringTable, IRPCInstance
    {
        private readonly IEnvironment environment;
        private readonly Localization localization;
        private readonly GarmeVan.Modules.Contracts.Logger.ILogger logger;
        private readonly StringTable loadedStringTable;
        /// <summary>
        /// Ids already warned about as missing; HashSet.Add returns false for a repeat, so each
        /// missing id is warned about at most once per instance.
        /// </summary>
        private readonly HashSet<string> loggedStringIds = new HashSet<string>();

        internal LoadedStringTable(Localization localization, string xmlData, string filename)
        {
            this.localization = localization;
            logger = localization.logger;
            environment = localization.environment;
            Name = filename;
            // The raw XML is expanded through the environment before parsing, so placeholders in
            // the file are resolved once at load time rather than per lookup.
            loadedStringTable = new StringTable(environment.Expand(xmlData));
            // Forwards the table's notification to subscribers of DefaultLocaleUsedForString;
            // without this the public event would never fire.
            loadedStringTable.DefaultLocaleUsedForString += OnDefaultLocaleUsedForString;
        }

        internal string GetCurrentLocale()
        {
            return loadedStringTable.CurrentLocale;
        }
        
        internal void SetCurrentLocale(string locale)
        {
            loadedStringTable.CurrentLocale = locale;
        }

        internal string ReadCurrentLocale()
        {
            return loadedStringTable.CurrentLocale;
        }

        internal void SelectLocale(string language)
        {
            // Matching runs against the owner's AvailableLanguages, not this table's own list; on
            // no match an error is logged and the current locale stays unchanged.
            var newLanguage = FindMatchingLanguage(language);
            if (newLanguage == null)
            {
                logger.Error($"The {Name} string table doesn't contain a translation for the {GetLocaleDisplayName(language)} language");
                return;
            }
            if (loadedStringTable.CurrentLocale == newLanguage) return;
            loadedStringTable.CurrentLocale = newLanguage;
        }

        public string[] UsedStringIds => loadedStringTable.UsedStringIds;

        public string[] UnusedStringIds => loadedStringTable.UnusedStringIds;

        public event DefaultLocaleUsedForStringEventHandler DefaultLocaleUsedForString;

        public string Name { get; }

        public string GetString(string id, GetStringOptions stringOptions)
        {
            // A null options argument is replaced by default options, so callers may pass null.
            stringOptions = stringOptions ?? new GetStringOptions();
            var textString = loadedStringTable.GetString(id, stringOptions.LanguageCode, stringOptions.LogWhenNotFound,
                stringOptions.IgnoreCase);
            if (textString == null)
            {
                // Because of short-circuiting, the id is recorded only when both switches are on,
                // so missing ids seen while logging was off can still be warned about later.
                if (stringOptions.LogWhenNotFound && localization.LogStringNotFound && loggedStringIds.Add(id))
                {
                    logger.Warn(
                        $"The string for Id '{id}' could not be found in the '{Name}' string table. Default locale '{loadedStringTable.CurrentLocale}' is '{loadedStringTable.DefaultLocale}'.");
                }
                return null;
            }
            if (stringOptions.AutoExpand)
            {
                // The same options are passed into expansion so nested lookups behave like this
                // one.
                textString = environment.Expand(textString,
                    new ExpandOptions {StringOptions = stringOptions});
            }
            return textString;
        }

        /// <summary>
        /// Locales with no translations are left out, so a locale added without texts is not
        /// offered.
        /// </summary>
        public string[] AvailableLanguages => loadedStringTable.Locales.Where(l => l.Translations.Length > 0).Select(l => l.Name).ToArray();

        private void OnDefaultLocaleUsedForString(string stringId, string defaultLocale)
        {
            DefaultLocaleUsedForString?.Invoke(stringId, defaultLocale);
        }

        internal void AddLocalesFromConfiguration(LocaleConfiguration[] localeConfigurations)
        {
            foreach (var localeConfiguration in localeConfigurations)
            {
                // Locale names are compared exactly and case-sensitively; a match gets the
                // configured translations added, otherwise a new active locale is created first.
                var locale = loadedStringTable.Locales.FirstOrDefault(l => l.Name == localeConfiguration.Name);
                if (locale == null)
                {
                    locale = new Locale
                    {
                        IsActive = true, Name = localeConfiguration.Name
                    };
                    loadedStringTable.AddLocale(locale);
                }
                foreach (var translationConfiguration in localeConfiguration.Translations)
                {
                    locale.AddTranslation(new Translation
                    {
                        Id = translationConfiguration.StringId,
                        Text = translationConfiguration.Text
                    }, false);
                }
            }
        }

        internal static string GetLocaleDisplayName(string language)
        {
            try
            {
                // "current" stands for the thread's current culture.
                if (language == "current")
                {
                    language = System.Globalization.CultureInfo.CurrentCulture.Name;
                }
                // For "de-DE" this gives "German (Germany)(de-DE)"; a name CultureInfo rejects
                // makes it throw, and the catch then returns the code unchanged.
                return new System.Globalization.CultureInfo(language).EnglishName+ $"({language})";
            }
            catch
            {
                return language;
            }
        }

        internal string FindMatchingLanguage(string language)
        {
            var newLanguage = language;
            if (newLanguage == "current")
            {
                newLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
            }

            // A name without '-' stays whole. For "en-GB" the search tries "en-GB", then "en",
            // then the first entry starting with "en-", such as "en-US". Every comparison ignores
            // case, and null is returned when nothing matches.
            var mainLanguage = newLanguage.Split('-')[0];
            return localization.AvailableLanguages.FirstOrDefault(l => l.Equals(newLanguage, StringComparison.InvariantCultureIgnoreCase)) ??
                   localization.AvailableLanguages.FirstOrDefault(l => l.Equals(mainLanguage, StringComparison.InvariantCultureIgnoreCase)) ??
                   localization.AvailableLanguages.FirstOrDefault(l => l.StartsWith($"{mainLanguage}-", StringComparison.InvariantCultureIgnoreCase));
        }
    }    
}
