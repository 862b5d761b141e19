/*
 * Parses one element-hiding filter line into a marker kind, a selector body, and the included and
 * excluded domains written before the marker, then tests page URIs against those domains. The
 * constructor splits the line once at the earliest marker it finds, and ParseDomains runs twice
 * over the same prefix, once for each list. MatchesDomains and IsGeneric then read those lists
 * together with the Settings object the constructor assigns.
 */
using System;
using System.Linq;
namespace GarmeVan.Adblock.Rules
{
    public class ContentFilterRule : Rule
    {
        private readonly ContentFilterBodyType bodyType;
        private readonly string[] domains;
        private readonly string[] domainExceptions;
        private readonly string body;
        /// <summary>
        /// Callers must first confirm a marker with HasBodyMarker; when no marker is present, First
        /// throws InvalidOperationException. Example: "example.com,~shop.example.com##.ad" gives
        /// prefix "example.com,~shop.example.com", body ".ad", Domains ["example.com"] and
        /// DomainExceptions ["shop.example.com"].
        /// </summary>
        internal ContentFilterRule(string line)
            : base(line)
        {
            string rule = line;
            // The marker that starts earliest in the line wins, so a marker appearing later inside
            // the body cannot move the split. Its index in BodyParts is cast straight to the enum,
            // so the enum order must match BodyParts.
            this.bodyType = (ContentFilterBodyType)System.Array.IndexOf<string>(ContentFilterRule.BodyParts, ContentFilterRule.BodyParts.Where(rule.Contains).OrderBy(part => rule.IndexOf(part, System.StringComparison.InvariantCulture)).First());
            string marker = ContentFilterRule.BodyParts[(int)this.BodyType];
            // IndexOf finds the same earliest occurrence that chose the type, so the prefix is
            // exactly the domain list and may be empty.
            string prefix = rule.Substring(0, rule.IndexOf(marker, System.StringComparison.InvariantCulture));
            this.Settings = new RuleSettings();
            this.body = rule.Substring(prefix.Length + marker.Length);
            this.domains = this.ParseDomains(prefix, false);
            this.domainExceptions = this.ParseDomains(prefix, true);
        }

        /// <summary>
        /// The position of each entry is its ContentFilterBodyType value, so reordering this array
        /// changes how every rule is classified.
        /// </summary>
        private static readonly string[] BodyParts = new string[]
            {
                "##",
                "#?#",
                "#@#",
                "#$#"
            };
        internal static bool HasBodyMarker(string line)
        {
            return System.Linq.Enumerable.Any<string>(ContentFilterRule.BodyParts, new System.Func<string, bool>(line.Contains));
        }
        public override bool IsGeneric
        {
            get
            {
                if (Settings.SiteKey.Length > 0)
                {
                    return false;
                }
                // A rule that lists only ~excluded domains still counts as generic, because only
                // included domains make it site-specific.
                return Domains.Length == 0;
            }
        }
        public override bool IsException
        {
            get
            {
                return this.BodyType == ContentFilterBodyType.ElementHidingException;
            }
        }
        public ContentFilterBodyType BodyType
        {
            get
            {
                return this.bodyType;
            }
        }
        public string[] Domains
        {
            get
            {
                return this.domains;
            }
        }
        public string[] DomainExceptions
        {
            get
            {
                return this.domainExceptions;
            }
        }
        public string Body
        {
            get
            {
                return this.body;
            }
        }
        /// <summary>
        /// A leading ~ marks an exception and is stripped before the entry is kept. Entries whose
        /// tilde state differs from selectExceptions become null and are filtered out, so each
        /// domain lands in exactly one of the two lists.
        /// </summary>
        private string[] ParseDomains(string domainList, bool selectExceptions)
        {
            return domainList.Split(new char[]
                {
                    ','
                }, System.StringSplitOptions.RemoveEmptyEntries).Select(delegate(string domain)
                {
                    bool startsWith = domain.StartsWith("~");
                    if (startsWith)
                    {
                        string text = domain.Substring(1);
                        domain = text;
                    }
                    if (startsWith != selectExceptions)
                    {
                        return null;
                    }
                    return domain;
                }).Where(delegate(string domain)
                        {
                            return domain != null;
                        }).ToArray<string>();
        }
        public bool MatchesDomains(System.Uri uri)
        {
            // With neither list, the rule applies everywhere, even when the URI is null.
            if (this.Domains.Length == 0 && this.DomainExceptions.Length == 0)
            {
                return true;
            }
            if (uri == null)
            {
                return false;
            }
            string text = uri.Host;
            if (text.StartsWith("www.", System.StringComparison.InvariantCulture))
            {
                text = text.Substring(4);
            }
            // The host must match at least one included domain, when any are listed, and must
            // match none of the excluded ones.
            return (this.Domains.Length == 0 || System.Linq.Enumerable.Any<string>(this.Domains, delegate(string domain)
            {
                return RuleSettings.IsHostMatch(domain, text, this.Settings.MatchCase);
            })) && (this.DomainExceptions.Length == 0 || !System.Linq.Enumerable.Any<string>(this.DomainExceptions, delegate(string domain)
            {
                return RuleSettings.IsHostMatch(domain, text, this.Settings.MatchCase);
            }));
        }
        public override string ToString()
        {
            return string.Format("##Body: [{0}, {1}]", this.BodyType, this.Body);
        }
    }
}
