using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GarmeVan.Modules.Localization
{
    public class CLDR
    {
        [Flags()]
        public enum ReplacementCondition
        {
            Never = 0x0,
            LeftIsEmpty = 0x1,
            RightIsEmpty = 0x2,
            LeftAndRightAreEmpty = 0x3,
            Always = 0xF,
            IsNotSymbol = 0x10
        }

        private readonly string m_CLDRLanguagesDirectoryPath;

        private Dictionary<string, Dictionary<string, string>> m_Languages = new Dictionary<string, Dictionary<string, string>>();

        public CLDR(string directoryPath)
        {
            this.m_CLDRLanguagesDirectoryPath = directoryPath;
        }

        private Dictionary<string, string> GetLanguage(string languageId)
        {
            Dictionary<string, string> dictionary;
            string path = Path.Combine(this.m_CLDRLanguagesDirectoryPath, languageId + ".json");
            if (!File.Exists(path))
            {
                return null;
            }
            JObject jObject = JObject.Parse(File.ReadAllText(path));
            dictionary = new Dictionary<string, string>();
            using (IEnumerator<JProperty> enumerator = jObject.Properties().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    JProperty current = enumerator.Current;
                    string text = current.Value.First?.ToString();
                    if (text != null)
                    {
                        dictionary[current.Name] = text;
                    }
                }
            }
            this.m_Languages[languageId] = dictionary;
            return dictionary;
        }

        private Dictionary<string, string> FindLanguage(string languageId)
        {
            Dictionary<string, string> language;
            if (!this.m_Languages.TryGetValue(languageId, out language))
            {
                language = this.GetLanguage(languageId);
            }
            return language;
        }

        private Dictionary<string, string> FindAlternativeLanguage(string languageId)
        {
            Dictionary<string, string> language = this.FindLanguage(languageId);
            if (language != null)
            {
                return language;
            }
            string[] parts = languageId.Split(new char[]
            {
                '-'
            });
            string primaryLanguageId = parts[0];
            if (primaryLanguageId == languageId)
            {
                return null;
            }
            language = this.FindLanguage(primaryLanguageId);
            if (language == null)
            {
                return null;
            }
            this.m_Languages[languageId] = language;
            return language;
        }

        public string ReplaceSymbols(string text, string languageId)
        {
            int length;
            if (text == null)
            {
                length = 0;
            }
            else
            {
                length = text.Length;
            }
            return this.ReplaceSymbols(text, languageId, 0, length);
        }

        public string ReplaceSymbols(string text, string languageId, int offset, int length)
        {
            if (text == null || length == 0)
            {
                return text;
            }
            languageId = languageId.ToLowerInvariant();
            Dictionary<string, string> dictionary = this.FindAlternativeLanguage(languageId);
            if (dictionary == null)
            {
                return text;
            }
            return this.ReplaceSymbols(text, dictionary, offset, length);
        }

        private string ReplaceSymbols(string input, Dictionary<string, string> symbols, int position, int length)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int index = position;
            while (index < length)
            {
                bool replaced = false;
                foreach (KeyValuePair<string, string> current in symbols)
                {
                    if (this.ReplaceSymbol(current, input, index, stringBuilder, length))
                    {
                        index += current.Key.Length;
                        replaced = true;
                        break;
                    }
                }
                if (!replaced)
                {
                    stringBuilder.Append(input[index]);
                    index++;
                }
            }
            return stringBuilder.ToString();
        }

        private bool ReplaceSymbol(KeyValuePair<string, string> symbol, string text, int index, StringBuilder output, int length)
        {
            if (!this.Matches(symbol.Key, text, index, length))
            {
                return false;
            }
            string value = symbol.Value;
            output.Append("«" + value + "»");
            return true;
        }

        private bool Matches(string symbol, string text, int index, int length)
        {
            if (index + symbol.Length > length)
            {
                return false;
            }
            return text.Substring(index, symbol.Length) == symbol;
        }
    }
}
