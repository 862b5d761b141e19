/*
 * Two filter kinds for a rule's URL pattern. UrlFilter runs the pattern through a UrlTextScanner,
 * and UrlRegexFilter compiles a slash-wrapped pattern as a regular expression against the absolute
 * URI. Both turn the rule's match-case setting into a case-ignoring flag.
 */
using System;
using System.Text.RegularExpressions;
using GarmeVan.Adblock.Common;

namespace GarmeVan.Adblock.Filters
{
    public class UrlFilter : Filter
    {
        private readonly UrlTextScanner _scanner;
        private readonly string _pattern;

        internal UrlFilter(string pattern, bool matchCase)
        {
            _pattern = pattern;
            // The scanner takes an ignore-case flag, hence the negation.
            _scanner = new UrlTextScanner(pattern, !matchCase);
        }

        public string TextScannerPattern
        {
            get { return _pattern; }
        }

        public override bool IsMatch(Uri uri)
        {
            return _scanner.IsMatch(uri);
        }

        public override string ToString()
        {
            return TextScannerPattern;
        }
    }

    public class UrlRegexFilter : Filter
    {
        private readonly Regex _regex;

        internal UrlRegexFilter(string pattern, bool matchCase)
        {
            // ECMAScript limits the regex syntax and behavior to ECMAScript-compatible rules.
            var options = RegexOptions.ECMAScript;

            if (!matchCase)
                options |= RegexOptions.IgnoreCase;

            // Drops the first and last characters, the enclosing slashes, e.g. "/ad[0-9]+/"
            // compiles "ad[0-9]+". RegexPattern therefore returns the pattern without slashes.
            _regex = new Regex(pattern.Substring(1, pattern.Length - 2), options);
        }

        public string RegexPattern
        {
            get { return _regex.ToString(); }
        }

        public override bool IsMatch(Uri uri)
        {
            return _regex.IsMatch(uri.AbsoluteUri);
        }

        public override string ToString()
        {
            return RegexPattern;
        }
    }
}
