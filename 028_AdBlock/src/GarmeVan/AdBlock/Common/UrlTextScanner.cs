/*
 * Compiles one rule's pattern text into an ordered chain of matchers and tests URIs against it.
 * Each matcher gets the position the previous one returned, and -1 means failure anywhere in the
 * chain. The constructor first strips a trailing '|' end anchor. It then handles an optional
 * leading domain anchor (giving a DomainMatcher) or a single leading '|' (giving a PrefixMatcher).
 * Finally it splits the rest at '*' and '^' into text, length-bounded and separator matchers.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Adblock.Common
{
    public class UrlTextScanner
    {
        private readonly UriMatcher[] _matchers;
        private readonly bool _atEnd;

        public UrlTextScanner(string rule, bool ignoreCase)
        {
            var matchers = new List<UriMatcher>();
            // E.g. "ads.js|" becomes "ads.js" with the end anchor set.
            _atEnd = rule.Length > 0 && rule[rule.Length - 1] == '|';
            if (_atEnd)
                rule = rule.Substring(0, rule.Length - 1);

            // The marker and its two characters are cut off. The domain then runs up to the first
            // separator character, e.g. "example.com/ads" gives domain "example.com" and rest
            // "/ads", keeping the separator in the rest.
            if (rule.StartsWith(StringResources.GetString(-874238289)))
            {
                rule = rule.Substring(2);
                if (rule.Length == 0)
                    throw new InvalidOperationException(StringResources.GetString(-874238378));

                var separatorIndex = FindSeparator(rule, 0);
                string domain;
                if (separatorIndex != -1)
                {
                    domain = rule.Substring(0, separatorIndex);
                    rule = rule.Substring(separatorIndex);
                }
                else
                {
                    domain = rule;
                    rule = string.Empty;
                }

                matchers.Add(new DomainMatcher(domain));
            }
            else if (rule.Length > 0 && rule[0] == '|')
            {
                rule = rule.Substring(1);
                string prefix;
                // After a leading '|', a second '|' ends the prefix and is dropped. Otherwise the
                // prefix runs to the first '*' or '^', which stays in the rule for the loop below.
                var pipeIndex = rule.IndexOf('|');
                if (pipeIndex == -1)
                {
                    var separatorIndex = rule.IndexOfAny(new[] { '*', '^' });
                    if (separatorIndex == -1)
                    {
                        prefix = rule;
                        rule = string.Empty;
                    }
                    else
                    {
                        prefix = rule.Substring(0, separatorIndex);
                        rule = rule.Substring(separatorIndex);
                    }
                }
                else
                {
                    prefix = rule.Substring(0, pipeIndex);
                    rule = rule.Substring(pipeIndex + 1);
                }

                matchers.Add(new PrefixMatcher(prefix, ignoreCase));
            }

            // Splits the remaining text at wildcards in order, e.g. "/ad*banner^" gives text
            // "/ad", a length-bounded matcher, text "banner", then a separator matcher.
            var length = rule.Length;
            var start = 0;
            for (var i = 0; i < length; i++)
            {
                var c = rule[i];
                if (c != '*' && c != '^')
                    continue;

                if (start < i)
                    matchers.Add(new ContainsMatcher(rule.Substring(start, i - start), ignoreCase));

                if (c == '*')
                    matchers.Add(new LengthBoundedMatcher());
                else
                    matchers.Add(new SeparatorMatcher());

                start = i + 1;
            }

            if (start < length)
                matchers.Add(new ContainsMatcher(rule.Substring(start), ignoreCase, _atEnd));

            _matchers = matchers.ToArray();
        }

        public bool IsMatch(string uri)
        {
            Uri parsed;
            if (Uri.TryCreate(uri, UriKind.Absolute, out parsed))
                return IsMatch(parsed);
            return false;
        }

        public bool IsMatch(Uri uri)
        {
            // A rule that starts with text (no | or || anchor) is tried again from the text's next place where its chain fails.
            var first = _matchers.Length > 0 ? _matchers[0] as ContainsMatcher : null;
            for (var start = 0; start != -1; )
            {
                var position = start;
                // Reset to -1 so the outer loop stops unless the first text matcher succeeds. When
                // it does, the retry begins one past where its text was found: e.g. "ad" found at
                // 10 returns 12, so the next try starts at 11.
                start = -1;
                foreach (var matcher in _matchers)
                {
                    position = matcher.IsMatch(uri, position);
                    if (position == -1)
                        break;
                    if (start == -1 && first != null)
                        start = position - first.Value.Length + 1;
                }
                // With the end anchor, a chain that succeeds short of the string's end is not a
                // match, and the loop may retry from the next start.
                if (position != -1 && (!_atEnd || position == uri.AbsoluteUri.Length))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the first character that ends a domain part, or -1 if there is
        /// none.
        /// </summary>
        private static int FindSeparator(string text, int startIndex)
        {
            var length = text.Length;
            for (var i = startIndex; i < length; i++)
            {
                switch (text[i])
                {
                    case '&':
                    case '*':
                    case '/':
                    case ':':
                    case '=':
                    case '?':
                    case '^':
                        return i;
                }
            }
            return -1;
        }
    }
}
