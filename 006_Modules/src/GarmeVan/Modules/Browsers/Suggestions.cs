using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Browsers
{
    /// <summary>
    /// Implements the <see cref="ISuggestions"/> interface to use the google api to get valid suggestions.
    /// </summary>
    public class Suggestions : ISuggestions
    {
        private readonly bool _suggestionsAreDisabled;

        /// <summary>
        /// Creates a new instance of the <see cref="Suggestions"/> class based on the config.
        /// </summary>
        public Suggestions(GarmeVanConfig config)
        {
            _suggestionsAreDisabled = !config.System.Browser.WebSearchEnabled;
        }

        /// <summary>
        /// Asynchronously returns a sorted list of up to 7 <see cref="Suggestion"/> for the given input <paramref name="query"/>.
        /// </summary>
        public async Task<Suggestion[]> Get(string query, string language)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(CreateApiCallUrl(query, language));
            webRequest.KeepAlive = false;
            try
            {
                using (var response = (HttpWebResponse)await webRequest.GetResponseAsync().ConfigureAwait(false))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return Array.Empty<Suggestion>();
                    }

                    using (var responseStream = response.GetResponseStream())
                    using (var readStream = new StreamReader(responseStream, GetResponseEncoding(response)))
                    {
                        JArray searchResult = JArray.Parse(await readStream.ReadToEndAsync().ConfigureAwait(false));

                        // the first array in the top level array contains the suggestion strings
                        var suggestionStrings = searchResult[1].ToObject<string[]>();

                        // the fifth element is a dictionary with two interesting keys
                        var meta = ((JObject)searchResult[4]).ToObject<SuggestionPayload>();

                        var suggestions = new List<Suggestion>();
                        for (int i = 0; i < suggestionStrings.Length; i++)
                        {
                            var suggestion = new Suggestion
                            {
                                Value = suggestionStrings[i],
                                Type = ToSuggestionType(meta.Types[i]),
                                Relevance = meta.Relevances[i]
                            };

                            suggestions.Add(suggestion);
                        }

                        // we fetch more suggestions than we just need for filtering etc.
                        return suggestions.Where(IsValidSuggestion).OrderByDescending(a => a.Relevance).Take(7).ToArray();
                    }
                }
            }
            catch
            {
                return Array.Empty<Suggestion>();
            }
        }

        /// <summary>
        /// Constructs a URL that can be used to call the google api.
        /// </summary>
        private static string CreateApiCallUrl(string input, string language)
        {
            string encodedInput = Uri.EscapeDataString(input);
            string encodedLanguage = Uri.EscapeDataString(language ?? string.Empty);

            // we cannot use legacy because we need the relevance of each suggestion, which is missing in those urls
            return @"https://suggestqueries.google.com/complete/search?output=chrome&hl=" + encodedLanguage + @"&q=" + encodedInput;
        }

        /// <summary>
        /// Returns the encoding declared by the response, or UTF-8 when none or an unknown one is declared.
        /// </summary>
        private static Encoding GetResponseEncoding(HttpWebResponse response)
        {
            try
            {
                return string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet);
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Converts the google api representation of a suggestion type to <see cref="SuggestionType"/>.
        /// </summary>
        private static SuggestionType ToSuggestionType(string suggestionType)
        {
            switch (suggestionType)
            {
                case "NAVIGATION":
                    return SuggestionType.Navigation;
                case "NAV_SUGGEST":
                case "NAV_SUGGEST_SITE":
                    return SuggestionType.Url;
                default:
                    return SuggestionType.Unknown;
            }
        }

        /// <summary>
        /// Determines if the <paramref name="suggestion"/> is a valid suggestion, based on its relevance and type.
        /// </summary>
        private bool IsValidSuggestion(Suggestion suggestion)
        {
            if (_suggestionsAreDisabled)
            {
                // we filter the query when we cannot use web-search, and its not a navigation
                return suggestion.Type == SuggestionType.Navigation;
            }

            return true;
        }

        /// <summary>
        /// Represents an object with interesting keys returned by the google autosuggest api.
        /// </summary>
        internal sealed class SuggestionPayload
        {
            [JsonProperty("google:suggesttype")]
            public string[] Types { get; set; }

            [JsonProperty("google:suggestrelevance")]
            public int[] Relevances { get; set; }
        }
    }
}
