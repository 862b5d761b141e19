using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace GarmeVan.ScreenReader.Speech
{
    /// <summary>
    /// Represents a text transformation that uses regular expressions.
    /// </summary>
    public sealed class TextReplacement
    {
        private Regex m_Regex;
        private string m_Pattern;
        private bool m_IgnoreCase;
        private string m_Replacement;

        /// <summary>
        /// The regular expression pattern that shall be matched.
        /// </summary>
        public string Pattern
        {
            get => m_Pattern;
            set { lock (this) { m_Pattern = value; m_Regex = null; } }
        }

        /// <summary>
        /// Determines whether the replacer considers casing when evaluating matches.
        /// </summary>
        public bool IgnoreCase
        {
            get => m_IgnoreCase;
            set { lock (this) { m_IgnoreCase = value; m_Regex = null; } }
        }

        /// <summary>
        /// The replacement value (use $1, $2, etc to access groups).
        /// </summary>
        public string Replacement
        {
            get => m_Replacement;
            set => m_Replacement = value;
        }

        /// <summary>
        /// Gets a <see cref="Regex"/> that can be used to find a match.
        /// </summary>
        [JsonIgnore]
        public Regex Regex
        {
            get
            {
                lock (this)
                {
                    if (m_Regex == null)
                    {
                        var options = RegexOptions.Multiline;

                        if (IgnoreCase)
                        {
                            options |= RegexOptions.IgnoreCase;
                        }

                        m_Regex = new Regex(Pattern, options);
                    }

                    return m_Regex;
                }
            }
        }
    }
}
