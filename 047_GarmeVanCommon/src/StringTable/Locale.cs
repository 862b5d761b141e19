/*
 * Holds one locale's translations in memory, keyed by Id, and converts to and from the
 * XML-serializable Serialization.Locale. The constructor copies the flags and passes each
 * serialized translation through AddTranslation. The implicit operator builds a new serialized
 * locale from the current values. GetText returns null when the locale is inactive or the name is
 * unknown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GarmeVan.Common.StringTable.Serialization;

namespace GarmeVan.Common.StringTable
{
    public class Locale
    {
        public string Name;
        public string Path;
        public bool IsActive = true;

        private readonly Dictionary<string, Translation> _translations = new Dictionary<string, Translation>();

        public Locale()
        {
        }

        public Locale(Serialization.Locale dataLocale)
        {
            IsActive = dataLocale.Active;
            Name = dataLocale.Name;
            Path = dataLocale.Path;
            foreach (var translation in dataLocale.Translations)
            {
                AddTranslation(translation, true);
            }
        }

        public Translation[] Translations => _translations.Values.ToArray();

        public void AddTranslation(Translation translation, bool generateDublicateWarnings)
        {
            if (_translations.ContainsKey(translation.Id))
            {
                if(generateDublicateWarnings)
                    Trace.WriteLine($"Dublicate string table entry with value: {translation.Id} detected. Name: {Name}. Dublicates are overwritten.");
                // On a duplicate Id the first Translation object stays in the dictionary and only
                // its Text is replaced. The later entry's text wins, but the earlier object is
                // kept.
                _translations[translation.Id].Text = translation.Text;
                return;
            }

            _translations.Add(translation.Id, translation);
        }

        public string GetText(string name, bool ignoreCase)
        {
            if (!IsActive)
                return null;

            Translation translation = null;
            if (ignoreCase)
            {
                // A case-insensitive lookup scans all entries one by one and takes the first match
                // in dictionary enumeration order. If nothing matches, the default pair's Value is
                // null, so GetText returns null.
                translation = _translations.FirstOrDefault(kvp => string.Equals(kvp.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            }
            else
            {
                _translations.TryGetValue(name, out translation);
            }
            return translation?.Text;
        }

        public static implicit operator Serialization.Locale(Locale locale)
        {
            var loc = new Serialization.Locale
            {
                Active = locale.IsActive,
                Name = locale.Name,
                Path = locale.Path,
                Translations = locale.Translations
            };
            return loc;
        }
    }
}
