/*
 * Replaces symbols such as emoji in text with their spoken names in parentheses. The names come
 * from per-language JSON files under an Annotations folder and are cached. A regional id like
 * "de-ch" falls back to its base "de". The scan tries every dictionary key at each position and
 * emits the first key that matches and passes its replacement condition; otherwise it copies one
 * char. A condition can require the symbol to stand apart from neighbouring letters or digits on
 * either side.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Text;

namespace GarmeVan.ScreenReader.CLDR
{
    [SuppressMessage("Design", "CA1031:Do not catch general exception types")]
    public sealed class Annotations
    {
        /// <summary>
        /// Always is 15, which covers bits 0–3 but not IsNotSymbol (16). Only the exact value 15
        /// short-circuits, so Always|IsNotSymbol (31) is handled as LeftIsEmpty and RightIsEmpty
        /// with whitespace-only separators.
        /// </summary>
        [Flags]
        public enum ReplacementCondition
        {
            Never = 0,
            Always = 15,
            LeftIsEmpty = (1 << 0),
            RightIsEmpty = (1 << 1),
            LeftAndRightAreEmpty = LeftIsEmpty | RightIsEmpty,
            IsNotSymbol = (1 << 4),
        }

        /// <summary>
        /// Keyed by lowercase language id. A regional id may map to the same dictionary instance as
        /// its base id.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _Cache = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Symbols absent from this table are treated as Always and replaced wherever they occur.
        /// </summary>
        public Dictionary<string, ReplacementCondition> SymbolReplacementConditions = new Dictionary<string, ReplacementCondition>
        {
            { "🎞", ReplacementCondition.RightIsEmpty },
            { "🎤", ReplacementCondition.LeftIsEmpty },
            { "🎥", ReplacementCondition.RightIsEmpty },
            { "🎦", ReplacementCondition.LeftIsEmpty },
            { "🎧", ReplacementCondition.RightIsEmpty },
            { "🎨", ReplacementCondition.LeftIsEmpty },
            { "🎬", ReplacementCondition.LeftIsEmpty },
            { "🎭", ReplacementCondition.LeftIsEmpty },
            { "🎮", ReplacementCondition.LeftIsEmpty },
            { "🎯", ReplacementCondition.LeftIsEmpty },
            { "🎰", ReplacementCondition.LeftIsEmpty | ReplacementCondition.IsNotSymbol },
            { "🎱", ReplacementCondition.LeftIsEmpty },
            { "🎲", ReplacementCondition.LeftAndRightAreEmpty },
            { "🎳", ReplacementCondition.RightIsEmpty },
            { "🎵", ReplacementCondition.LeftIsEmpty },
            { "🎶", ReplacementCondition.LeftAndRightAreEmpty },
            { "🎷", ReplacementCondition.LeftAndRightAreEmpty },
            { "🎸", ReplacementCondition.LeftAndRightAreEmpty },
        };

        private readonly string _directoryPath;

        public Annotations(string assetsDirectoryPath)
        {
            // Files are looked up as <assets>/Annotations/<languageId>.json.
            _directoryPath = Path.Combine(assetsDirectoryPath, "Annotations");
        }

        /// <summary>
        /// Loads the annotations for the given language from the corresponding json file and stores them in the cache.
        /// Returns null without caching anything if there is no json file for this language.
        /// </summary>
        private Dictionary<string, string> LoadAnnotations(string languageId)
        {
            Dictionary<string, string> cachedAnnotations = null;
            string annotationsPath = Path.Combine(_directoryPath, languageId + ".json");
            if (File.Exists(annotationsPath) == false)
            {
                return null;
            }

            // Parse errors are not caught here and reach the caller of ReplaceSymbols.
            JObject jsonObject = JObject.Parse(File.ReadAllText(annotationsPath));
            cachedAnnotations = new Dictionary<string, string>();
            foreach (var pair in jsonObject.Properties())
            {
                // Takes the text of the property value's first child token. A property whose value
                // has no child, such as an empty array, is skipped.
                var value = pair.Value.First?.ToString();
                if (value != null)
                {
                    cachedAnnotations[pair.Name] = value;
                }

            }
            // Only a successful load is cached. A missing file leaves no entry, so later lookups
            // check the disk again.
            _Cache[languageId] = cachedAnnotations;
            return cachedAnnotations;
        }

        /// <summary>
        /// Returns a dictionary containing annotations for the given language. If there are no annotations for this language in cache: try to load them from the corresponding json file.
        /// Return null if | there are no annotations in cache and loading from the json file fails
        /// </summary>
        private Dictionary<string, string> GetCacheForLanguageId(string languageId)
        {
            if (_Cache.TryGetValue(languageId, out var dict))
            {
                return dict;
            }

            return LoadAnnotations(languageId);
        }

        #region [ GetAnnotationsDictionary ]
        private Dictionary<string, string> GetAnnotationsDictionary(string languageId)
        {
            Dictionary<string, string> dictionary = GetCacheForLanguageId(languageId);
            if (dictionary != null)
            {
                return dictionary;
            }

            // "de-ch" gives base "de". An id with no '-' is its own base, so it returns null
            // instead of retrying the same lookup.
            var idLangSplit = languageId.Split('-');
            var baseLanguageId = idLangSplit[0];
            if (baseLanguageId == languageId)
            {
                return null;
            }

            dictionary = GetCacheForLanguageId(baseLanguageId);
            if (dictionary == null)
            {
                return null;
            }

            // Stores the base dictionary under the regional id so later calls skip the fallback.
            _Cache[languageId] = dictionary;
            return dictionary;

        }
        #endregion

        #region [ ReplaceSymbols ]
        public string ReplaceSymbols(string text, string languageId)
        {
            return ReplaceSymbols(text, languageId, 0, text.Length);
        }
        /// <summary>
        /// Despite its name, length is an exclusive end index, not a count. ReplaceSymbols(text,
        /// id) passes 0 and text.Length. With offset 2 and length 5, chars 2 to 4 are processed.
        /// </summary>
        public string ReplaceSymbols(string text, string languageId, int offset, int length)
        {
            // Lowercasing makes "de-CH" and "de-ch" share one cache entry and one file name.
            languageId = languageId.ToLowerInvariant();

            Dictionary<string, string> annotationsDictionary = GetAnnotationsDictionary(languageId);
            if (annotationsDictionary == null)
            {
                // With no annotations, the requested range is returned unchanged: length - offset
                // chars starting at offset.
                return text.Substring(offset, length - offset);
            }

            return Replace(text, annotationsDictionary, offset, length);
        }

        private string Replace(string text, Dictionary<string, string> annotationsDictionary, int offset, int length)
        {
            StringBuilder result = new StringBuilder();
            // Each position enumerates the whole dictionary. If two keys match at one position,
            // such as a sequence and its own prefix, whichever the enumeration yields first wins.
            for (int i = offset; i < length;)
            {
                bool replacementDone = false;
                foreach (var pair in annotationsDictionary)
                {
                    if (Replace(pair, text, i, result, length))
                    {
                        i += pair.Key.Length;
                        replacementDone = true;
                        break;
                    }
                }

                if (replacementDone == false)
                {
                    // Copies one UTF-16 char. An unmatched surrogate pair is still copied whole,
                    // over two iterations.
                    result.Append(text[i]);
                    ++i;
                }
            }
            return result.ToString();
        }

        private bool Replace(KeyValuePair<string, string> annotation, string text, int offset, StringBuilder result, int maxOffset)
        {
            string symbol = annotation.Key;

            if (MatchesSymbol(symbol, text, offset, maxOffset) == false)
            {
                return false;
            }

            if (IsMatchingReplacementCondition(symbol, text, offset) == false)
            {
                return false;
            }

            var value = annotation.Value;
            // An annotation "guitar" is emitted as "(guitar)".
            result.Append("(" + value + ")");

            return true;
        }

        private bool MatchesSymbol(string symbol, string text, int offset, int maxOffset)
        {
            // A symbol that would run past the exclusive end index does not match.
            if (offset + symbol.Length > maxOffset)
            {
                return false;
            }
            else
            {
                return text.Substring(offset, symbol.Length) == symbol;
            }
        }


        private bool IsMatchingReplacementCondition(string emojiKey, string text, int offset)
        {
            if (SymbolReplacementConditions.TryGetValue(emojiKey, out var replacementCondition) == false)
            {
                replacementCondition = ReplacementCondition.Always;
            }

            return IsMatchingReplacementCondition(replacementCondition, emojiKey, text, offset);
        }


        #region [ ReplacementCondition ]
        /// <summary>
        /// Whitespace always counts as a separator. With isNotSymbol set, only whitespace counts.
        /// Otherwise any char outside the letter and digit categories also counts, including
        /// punctuation and surrogate halves, so "🎲🎲" still separates the two dice.
        /// </summary>
        private bool IsSpaceSeparator(char chr, bool isNotSymbol)
        {
            if (char.IsWhiteSpace(chr))
            {
                return true;
            }
            else if (isNotSymbol)
            {
                return false;
            }
            else
            {
                UnicodeCategory unicodeCategory = Char.GetUnicodeCategory(chr);
                switch (unicodeCategory)
                {
                    case UnicodeCategory.UppercaseLetter:
                    case UnicodeCategory.LowercaseLetter:
                    case UnicodeCategory.TitlecaseLetter:
                    case UnicodeCategory.ModifierLetter:
                    case UnicodeCategory.OtherLetter:
                    case UnicodeCategory.DecimalDigitNumber:
                    case UnicodeCategory.LetterNumber:
                        return false;
                    default:
                        return true;
                }
            }
        }

        private bool IsMatchingReplacementCondition(ReplacementCondition replacementCondition, string symbol, string text, int offset)
        {
            if (replacementCondition == ReplacementCondition.Never)
            {
                return false;
            }
            if (replacementCondition == ReplacementCondition.Always)
            {
                return true;
            }

            if ((replacementCondition & ReplacementCondition.LeftIsEmpty) == ReplacementCondition.LeftIsEmpty)
            {
                // Start of text counts as empty on the left. The check reads text[offset - 1] even
                // when that char lies before the requested range. For 🎰 (LeftIsEmpty|IsNotSymbol),
                // both "x🎰" and ",🎰" are rejected, while " 🎰" is replaced.
                if (offset != 0 && IsSpaceSeparator(text[offset - 1], (replacementCondition & ReplacementCondition.IsNotSymbol) != 0) == false)
                {
                    return false;
                }
            }

            if ((replacementCondition & ReplacementCondition.RightIsEmpty) == ReplacementCondition.RightIsEmpty)
            {
                var rightOffset = offset + symbol.Length;
                // The right neighbour is checked against the whole text, not the range end. For 🎞
                // (RightIsEmpty), "🎞a" is left as is, while "🎞." is replaced because '.' is
                // punctuation.
                if (rightOffset < text.Length && IsSpaceSeparator(text[rightOffset], (replacementCondition & ReplacementCondition.IsNotSymbol) != 0) == false)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
        #endregion
    }
}
