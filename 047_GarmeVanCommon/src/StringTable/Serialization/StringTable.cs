/*
 * Defines the XML shapes of a string table file and loads one. Load deserializes the table, then
 * calls Update on each Locale. Update either keeps the locale's inline String elements or, when
 * Path is set, reads them from that separate file. Locales that share a Name are then merged into
 * a single entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace GarmeVan.Common.StringTable.Serialization
{
    public class Locale
    {
        [XmlAttribute] 
        public string Name;
        [XmlAttribute]
        public string Path;
        [XmlElement("String")]
        public Translation[] Translations;

        [XmlAttribute]
        public bool Active = true;

        public Locale()
        {
        }

        internal void Update()
        {
            if (string.IsNullOrEmpty(Path))
            {
                // just copy data of this locale
                Translations = Translations ?? Array.Empty<Translation>();
                return;
            }

            using (var fs = File.OpenRead(Path))
            {
                var ser = new XmlSerializer(typeof(Locale));
                var data = (Locale) ser.Deserialize(fs);
                Translations = data.Translations ?? Array.Empty<Translation>();
                // The Name given in the table takes precedence. The referenced file's Name is used
                // only when the table's own Name is null or empty.
                Name = !string.IsNullOrEmpty(Name) ? Name : data.Name;
            }
        }
    }

    public class StringTable
    {
        string defaultLocale;
        Locale[] locales;

        [XmlAttribute]
        public string DefaultLocale
        {
            get { return defaultLocale; }
            set { defaultLocale = value; }
        }

        [XmlElement("Locale")]
        public Locale[] Locales
        {
            get { return locales; }
            set { locales = value; }
        }

        public static StringTable Load(string path)
        {
            using (var fs = File.OpenRead(path))
            {
                var ser = new XmlSerializer(typeof(StringTable));
                var data = (StringTable) ser.Deserialize(fs);

                var locales = new Dictionary<string, Locale>();

                // some legacy files use xml schema inclusion
                foreach (var locale in data.Locales ?? Array.Empty<Locale>())
                {
                    locale.Update();
                    Locale oldLocale;
                    if (!locales.TryGetValue(locale.Name, out oldLocale))
                    {
                        locales.Add(locale.Name, locale);
                        continue;
                    }

                    // The later locale's translations are placed before the earlier ones. For
                    // example, entries [a] and then [b] under the same name give [b, a]. Update
                    // has already replaced a null array on either side with an empty one.
                    oldLocale.Translations = locale.Translations.Concat(oldLocale.Translations).ToArray();
                }
                data.Locales = locales.Values.ToArray();
                return data;
            }
        }
    }
}
