/*
 * Parses one blocking rule line. A leading "@@" marks an exception rule, and text after the last
 * '$' becomes the option settings. The remaining pattern becomes a regex filter when it starts and
 * ends with '/', and a scanner-based URL filter otherwise.
 */
using GarmeVan.Adblock.Filters;

namespace GarmeVan.Adblock.Rules
{
    public class BlockingRule : Rule
    {
        private readonly Filter _filter;
        private readonly bool _isException;

        internal BlockingRule(string line)
            : base(line)
        {
            var value = line;
            var beginsWithAtAt = line.StartsWith("@@");
            _isException = beginsWithAtAt;
            if (beginsWithAtAt)
            {
                value = value.Substring(2);
            }

            // The last '$' is used, so earlier '$' characters stay in the pattern. E.g.
            // "@@ads.js$script" gives an exception with pattern "ads.js" and options "script", and
            // a line without '$' gets empty options.
            var signIndex = value.LastIndexOf("$", System.StringComparison.InvariantCulture);

            var pattern = signIndex >= 0 ? value.Substring(0, signIndex) : value;
            var ruleOptions = signIndex >= 0 ? value.Substring(signIndex + 1) : string.Empty;

            // Settings must exist before the filter is built, since its MatchCase decides the
            // filter's case handling.
            Settings = new RuleSettings(ruleOptions);

            if (pattern.StartsWith("/") && pattern.EndsWith("/"))
                _filter = new UrlRegexFilter(pattern, Settings.MatchCase);
            else
                _filter = new UrlFilter(pattern, Settings.MatchCase);
        }

        internal static bool IsUrlRule(string line)
        {
            // Any line without a body marker, as ContentFilterRule defines it, counts as a URL
            // rule.
            return !ContentFilterRule.HasBodyMarker(line);
        }

        public Filter Filter
        {
            get { return _filter; }
        }

        public override bool IsException
        {
            get { return _isException; }
        }

        public override bool IsGeneric
        {
            // Generic means the options name no site key and no domains.
            get { return Settings.SiteKey.Length == 0 && Settings.Domains.Length == 0; }
        }
    }
}
