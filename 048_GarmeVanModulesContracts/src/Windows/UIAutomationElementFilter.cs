/*
 * Describes a UI automation element to look for by id, text, name, type and nested child filters.
 */
using System;
using Newtonsoft.Json;
using GarmeVan.Common.Module;

namespace GarmeVan.Modules.Contracts.Windows
{
    public class UIAutomationElementFilter
    {
        public string Id;
        public string Text;
        public string Name;
        public string Type;
        public UIAutomationElementFilter[] Children = Array.Empty<UIAutomationElementFilter>();

        TextScanner _textScanner;
        /// <summary>
        /// Kept out of JSON and built from Text on first read, then cached; empty Text gives null,
        /// and changing Text after the first build leaves the cached scanner unchanged.
        /// </summary>
        [JsonIgnore]
        public TextScanner TextScanner
        {
            get
            {
                if (_textScanner is null && !string.IsNullOrEmpty(Text))
                    _textScanner = new TextScanner(Text, false);

                return _textScanner;
            }
        }
    }
}
