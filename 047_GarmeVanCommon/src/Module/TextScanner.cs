/*
 * Matches text against a pattern in which '*' stands for any run of characters, such as "ab*cd".
 * The constructor splits the pattern once into a list of literal and wildcard terms; IsMatch then
 * walks those terms left to right over the text, moving a position forward with IndexOf. Unless
 * matchCase is set, both pattern and text are lower-cased with the invariant culture. The static
 * helpers create a scanner lazily in a caller's field and reuse it afterwards.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Common.Module
{
    public class TextScanner
    {
        // Appended to configured URL paths (024 UrlFilter): the wildcard, so a path also matches what lies beneath it.
        public const string PathSeparator = "*";

        private readonly List<TermInfo> _terms;
        private readonly bool _matchCase;

        public TextScanner(string search, bool matchCase = false)
        {
            _matchCase = matchCase;
            // Example: "ab*cd" becomes three terms, "ab", "*" and "cd"; an empty pattern gives no
            // terms and then matches only empty text.
            _terms = GetTerms(matchCase ? search : search.ToLowerInvariant());
        }

        /// <summary>
        /// Returns null when search is null or empty, meaning no filter. A scanner already in
        /// textScanner is reused as is, so a later call with a different search still applies the
        /// first pattern.
        /// </summary>
        public static bool? IsMatchOptional(string text, string search, ref TextScanner textScanner)
        {
            if (string.IsNullOrEmpty(search))
                return null;
            if (textScanner == null)
                textScanner = new TextScanner(search);
            return textScanner.IsMatch(text);
        }

        public bool IsMatch(string text)
        {
            // Null text matches only when the whole pattern is a single "*".
            if (text == null)
                return _terms.Count == 1 && _terms[0].IsWildcard;
            return IsMatch(_terms, 0, _matchCase ? text : text.ToLowerInvariant());
        }

        private bool IsMatch(List<TermInfo> terms, int termsStart, string text)
        {
            var previousIsWildcard = false;

            foreach (var term in terms)
            {
                var nextTermsStart = termsStart;
                // The last literal after a wildcard is checked against the end of the text. Trace
                // "ab*cd" on "abxxcd": "ab" matches at 0 and the position becomes 2; "*" passes;
                // for "cd" end is 6 - 2 = 4, which is at least 2, and "cd" sits at 4, so it
                // matches.
                if (previousIsWildcard && !term.IsWildcard && ReferenceEquals(term, terms[terms.Count - 1]))
                {
                    // A final term after a wildcard has to sit at the end of the text
                    var end = text.Length - term.Term.Length;
                    return end >= termsStart && text.IndexOf(term.Term, end) == end;
                }

                if (!IsMatchTarget(term, ref nextTermsStart, text, previousIsWildcard))
                {
                    return false;
                }

                termsStart = nextTermsStart;
                previousIsWildcard = term.IsWildcard;
            }

            // Without a trailing wildcard the terms must use up the whole text: "ab" on "abc" ends
            // at position 2, not 3, so it fails.
            if (!previousIsWildcard)
            {
                return termsStart == text.Length;
            }

            return true;
        }

        private bool IsMatchTarget(TermInfo term, ref int termsStart, string text, bool previousIsWildcard)
        {
            if (term.IsWildcard)
            {
                return true;
            }

            // The term is searched from the current position; after a wildcard the first
            // occurrence is taken and later occurrences are never tried.
            int termIndex = text.IndexOf(term.Term, termsStart);
            if (termIndex > -1)
            {
                // Without a preceding wildcard the term has to follow directly
                if (!previousIsWildcard && termIndex != termsStart)
                    return false;

                termsStart = termIndex + term.Term.Length;
                return true;
            }

            return false;
        }

        private List<TermInfo> GetTerms(string search)
        {
            var terms = new List<TermInfo>();

            // Stops when NextTerm returns an empty term, which happens only at the end of the
            // pattern.
            for (TermInfo term = NextTerm(0, search); term.Term.Length > 0; term = NextTerm(term.NextTermStartIndex, search))
            {
                terms.Add(term);
            }

            return terms;
        }

        /// <summary>
        /// Reads one term starting at termsStart: a '*' there becomes a one-character wildcard
        /// term; otherwise characters up to the next '*' or the end form a literal. "**" therefore
        /// yields two wildcard terms.
        /// </summary>
        private TermInfo NextTerm(int termsStart, string search)
        {
            TermInfo termInfo = new TermInfo();

            termInfo.NextTermStartIndex = termsStart;
            while (termInfo.NextTermStartIndex < search.Length)
            {
                char currentChar = search[termInfo.NextTermStartIndex];
                if(currentChar=='*')
                {
                    // Is term start with wildcard?
                    if(termsStart==termInfo.NextTermStartIndex)
                    {
                        termInfo.NextTermStartIndex++;
                        // Current term is a wildcard
                        termInfo.IsWildcard = currentChar=='*';
                        // Found the remaining string which may contain additional wildcards and terms
                        break;
                    }
                    else
                    {
                        // Wildcard after term is beginning of next term/wildcard
                        // Found both term and remaining string which may contain additional wildcards and terms
                        break;
                    }
                } 

                // Check next char
                termInfo.NextTermStartIndex++;
            }

            termInfo.Term = search.Substring(termsStart, termInfo.NextTermStartIndex - termsStart);

            return termInfo;
        }

        /// <summary>
        /// Fills field from search on first use; when both are null it returns null and leaves
        /// field unset. An existing scanner is returned without comparing its pattern to search.
        /// </summary>
        public static TextScanner EnsureScanner(ref TextScanner field, string search)
        {
            if (field == null)
            {
                if(search == null)
                {
                    return null;
                }

                field = new TextScanner(search);
            }

            return field;
        }

        private class TermInfo
        {
            public string Term;
            public bool IsWildcard;
            public int NextTermStartIndex;

            public override string ToString()
            {
                return string.Format(
                    "Term = '{0}', IsWildcard = {1}, NextTermStartIndex = {2}",
                    Term,
                    IsWildcard,
                    NextTermStartIndex
                );
            }
        }
    }
}
