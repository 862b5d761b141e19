/*
 * Resolves localized text by id from locales keyed by name, trying the requested or current
 * locale, then its main language, then each comma-separated default locale and its main language,
 * and stopping at the first hit. Every id that resolves is recorded, so UnusedStringIds can list
 * translation ids that no lookup has found yet. DefaultLocaleUsedForString reports when a default
 * locale supplied the text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GarmeVan.Common.StringTable
{
	public class StringTable
	{
		public StringTable()
		{
		}

		/// <summary>Loads the table from its file (the format of Serialization.StringTable; 006 and 012 pass file paths).</summary>
		public StringTable(string path)
		{
			// Locales go through AddLocale in file order, so two with the same name make loading
			// throw.
			var data = Serialization.StringTable.Load(path);
			this.defaultLocale = data.DefaultLocale;
			foreach (var dataLocale in data.Locales)
				this.AddLocale(new Locale(dataLocale));
		}

		/// <summary>
		/// "a, b" gives ["a", "b"]; the order is the fallback priority, and DefaultLocale must be
		/// non-null once fallback is reached.
		/// </summary>
		private string[] GetDefaultLocaleLanguages()
		{
			return Enumerable.ToArray<string>(from a in this.DefaultLocale.Split(new char[]
			{
				','
			})
			select a.Trim());
		}

		public string CurrentLocale
		{
			get
			{
				return this.currentLocale;
			}
			set
			{
				this.currentLocale = value;
			}
		}

		public string DefaultLocale
		{
			get
			{
				return this.defaultLocale;
			}
			set
			{
				this.defaultLocale = value;
			}
		}

		public Locale[] Locales
		{
			get
			{
				return Enumerable.ToArray<Locale>(this.languageLocaleMapping.Values);
			}
		}

		public string[] UsedStringIds
		{
			get
			{
				return Enumerable.ToArray<string>(this.usedStringIds.Keys);
			}
		}

		public string[] UnusedStringIds
		{
			get
			{
				// Distinct ids across all locales minus the found ones: locales holding {x, y} and
				// {y, z}, with only y looked up, give {x, z}.
				return Enumerable.ToArray<string>(Enumerable.Except<string>(Enumerable.Distinct<string>(Enumerable.SelectMany<Locale, string>(this.Locales, delegate(Locale a)
				{
					return Enumerable.Select<Serialization.Translation, string>(a.Translations, (Serialization.Translation t) => t.Id);
				})), this.usedStringIds.Keys));
			}
		}

		public static string GetMainLanguage(string language)
		{
			return StringTable.mainLanguagePattern.Match(language).Value;
		}

		public event DefaultLocaleUsedForStringEventHandler DefaultLocaleUsedForString;

		/// <summary>
		/// Dictionary.Add throws on a name already present.
		/// </summary>
		public void AddLocale(Locale locale)
		{
			this.languageLocaleMapping.Add(locale.Name, locale);
		}

		public string GetString(string name, string languageCode = null, bool logWhenNotFound = true, bool ignoreCase = false)
		{
			// If CurrentLocale is also null, the dictionary lookup in the private overload throws.
			if (null == languageCode)
			{
				languageCode = this.currentLocale;
			}
			string text = this.GetString(name, languageCode, ignoreCase);
			if (null == text)
			{
				text = this.GetString(name, StringTable.GetMainLanguage(languageCode), ignoreCase);
			}
			if (null == text)
			{
				string[] array = this.GetDefaultLocaleLanguages();
				for (int i = 0; i < array.Length; i++)
				{
					text = (this.GetString(name, array[i], ignoreCase) ?? this.GetString(name, StringTable.GetMainLanguage(array[i]), ignoreCase));
					if (null != text)
					{
						if (!logWhenNotFound)
						{
							break;
						}
						// The handler is copied to a local so that an unsubscribe between the null
						// check and the call cannot null it; it fires only when logWhenNotFound is
						// true.
						DefaultLocaleUsedForStringEventHandler defaultLocaleUsedForString = this.DefaultLocaleUsedForString;
						if (null == defaultLocaleUsedForString)
						{
							break;
						}
						defaultLocaleUsedForString(name, array[i]);
						break;
					}
				}
			}
			return text;
		}

		public bool TryGetString(string name, out string translation, string languageCode = null, bool logWhenNotFound = true)
		{
			translation = this.GetString(name, languageCode, logWhenNotFound, false);
			return null != translation;
		}

		private string GetString(string name, string locale, bool ignoreCase)
		{
			Locale locale2;
			if (!this.languageLocaleMapping.TryGetValue(locale, out locale2))
			{
				return null;
			}
			string text = locale2.GetText(name, ignoreCase);
			if (null != text)
			{
				// TryAdd ignores repeats, so this dictionary acts as a thread-safe set of found
				// ids.
				this.usedStringIds.TryAdd(name, name);
			}
			return text;
		}

		public static implicit operator Serialization.StringTable(StringTable stringTable)
		{
			return new Serialization.StringTable
			{
				DefaultLocale = stringTable.DefaultLocale,
				Locales = Enumerable.ToArray<Serialization.Locale>(Enumerable.Select<Locale, Serialization.Locale>(stringTable.Locales, (Locale a) => (Serialization.Locale)a))
			};
		}

		private string currentLocale;

		private string defaultLocale;

		private readonly Dictionary<string, Locale> languageLocaleMapping = new Dictionary<string, Locale>();

		private readonly ConcurrentDictionary<string, string> usedStringIds = new ConcurrentDictionary<string, string>();

		private static readonly Regex mainLanguagePattern = new Regex(au.ly(-1790891395), RegexOptions.Compiled);
	}
}
