/*
 * Maps a From string to a To string, exposing From as a TextScanner kept in a private field and
 * excluded from JSON.
 */
using GarmeVan.Common.Module;
using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
    public class PathRemappingConfig
    {
        private TextScanner? fromScanner;

        [JsonIgnore]
        public TextScanner FromTextScanner => TextScanner.EnsureScanner(ref fromScanner, From);
        public string? From
        {
            get;
            set;
        }
        public string? To
        {
            get;
            set;
        }
    }
}
