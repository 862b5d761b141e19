/*
 * Loads ad-block filter lists line by line, taking header metadata from "! Key: value" comment
 * lines and turning other non-blank lines into rules. AddRule keeps each parsed rule in one master
 * list and also files it into one of four lists by its kind and whether it is an exception.
 * FindBlockRules and FindContentFilterRules answer a request in stages. They first collect the
 * matching blocking exceptions and use their settings either to return nothing or to drop generic
 * or specific rules. They then match the remaining rules against the request. Rules build up
 * across reads until Clear is called.
 */
namespace GarmeVan.Adblock.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    
    public class RuleList
    {
        /// <summary>
        /// Checked only after the metadata prefixes, so "! Homepage: " and similar headers are
        /// still read; any other line starting with one of these is ignored rather than parsed.
        /// </summary>
        private static readonly string[] skippedLinePrefixes = new[] { "!", "[uBlock Origin]", "[Adblock Plus 2.0]" };

        private string homepage;
        private string title;
        private TimeSpan? expires;
        private string redirect;
        private int? version;
        private DateTime? updatedUtc;
        /// <summary>
        /// Holds every parsed rule in insertion order; the four lists below hold the same objects
        /// split by type and exception flag, and RuleCount counts this list.
        /// </summary>
        private readonly List<Rule> rules = new List<Rule>();
        private readonly List<ContentFilterRule> contentFilterRules = new List<ContentFilterRule>();
        private readonly List<ContentFilterRule> contentFilterRuleExceptions = new List<ContentFilterRule>();
        private readonly List<BlockingRule> blockRules = new List<BlockingRule>();
        private readonly List<BlockingRule> blockRuleExceptions = new List<BlockingRule>();

        public RuleList()
        {
        }

        /// <summary>
        /// Goes through ReadFromFile, so UpdatedUtc starts as the file's last-write time unless the
        /// list carries a parseable "! Updated:" header.
        /// </summary>
        public RuleList(string filePath)
        {
            this.ReadFromFile(filePath);
        }

        /// <summary>
        /// Leaves UpdatedUtc null unless the stream has a parseable "! Updated:" header, and the
        /// StreamReader inside disposes the stream.
        /// </summary>
        public RuleList(Stream stream)
        {
            this.ReadFromStream(stream);
        }

        public string Homepage
        {
            get { return this.homepage; }
            private set { this.homepage = value; }
        }

        public string Title
        {
            get { return this.title; }
            private set { this.title = value; }
        }

        public TimeSpan? Expires
        {
            get { return this.expires; }
            private set { this.expires = value; }
        }

        public string Redirect
        {
            get { return this.redirect; }
            private set { this.redirect = value; }
        }

        public int? Version
        {
            get { return this.version; }
            private set { this.version = value; }
        }

        public DateTime? UpdatedUtc
        {
            get { return this.updatedUtc; }
            private set { this.updatedUtc = value; }
        }

        public int RuleCount
        {
            get { return this.rules.Count; }
        }

        public IEnumerable<Rule> AllRules
        {
            get { return this.rules; }
        }

        public IEnumerable<BlockingRule> BlockingRules
        {
            get { return this.blockRules; }
        }

        public IEnumerable<BlockingRule> BlockingRuleExceptions
        {
            get { return this.blockRuleExceptions; }
        }

        public IEnumerable<ContentFilterRule> ContentFilterRules
        {
            get { return this.contentFilterRules; }
        }

        public IEnumerable<ContentFilterRule> ContentFilterRuleExceptions
        {
            get { return this.contentFilterRuleExceptions; }
        }

        /// <summary>
        /// Returns null without storing anything for lines starting with "!", and lets ParseRule's
        /// NotSupportedException escape for lines it does not recognise.
        /// </summary>
        public Rule AddRule(string line)
        {
            var rule = this.ParseRule(line);
            if (rule == null)
            {
                return null;
            }

            this.rules.Add(rule);
            if (rule is ContentFilterRule contentFilterRule)
            {
                if (contentFilterRule.IsException)
                {
                    this.contentFilterRuleExceptions.Add(contentFilterRule);
                }
                else
                {
                    this.contentFilterRules.Add(contentFilterRule);
                }
            }
            else if (rule is BlockingRule blockingRule)
            {
                if (blockingRule.IsException)
                {
                    this.blockRuleExceptions.Add(blockingRule);
                }
                else
                {
                    this.blockRules.Add(blockingRule);
                }
            }
            
            return rule;
        }

        /// <summary>
        /// Empties only the rule lists; Homepage, Title, Expires and the other metadata keep their
        /// values until a later read overwrites them.
        /// </summary>
        public void Clear()
        {
            this.rules.Clear();
            this.blockRules.Clear();
            this.blockRuleExceptions.Clear();
            this.contentFilterRules.Clear();
            this.contentFilterRuleExceptions.Clear();
        }

        public void ReadFromFile(string filePath)
        {
            // Set before parsing so that an "! Updated:" header read from the content replaces
            // this file timestamp.
            this.UpdatedUtc = new FileInfo(filePath).LastWriteTimeUtc;

            using (var stream = File.OpenRead(filePath))
            {
                this.ReadFromStream(stream);
            }
        }

        public void ReadFromStream(Stream stream)
        {
            // The StreamReader owns the passed stream and disposes it on exit, so a caller cannot
            // reuse the stream afterwards.
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // Header matching is case-sensitive and needs exactly one space after the
                    // colon. Each Substring length equals its prefix, so "! Homepage: x" yields
                    // "x".
                    if (line.StartsWith("! Homepage: "))
                    {
                        this.Homepage = line.Substring(12);
                        continue;
                    }

                    if (line.StartsWith("! Redirect: "))
                    {
                        this.Redirect = line.Substring(12);
                        continue;
                    }

                    if (line.StartsWith("! Title: "))
                    {
                        this.Title = line.Substring(9);
                        continue;
                    }

                    if (line.StartsWith("! Version: "))
                    {
                        // A non-numeric version leaves any earlier Version value in place.
                        if (int.TryParse(line.Substring(11), out var version))
                        {
                            this.Version = version;
                        }

                        continue;
                    }

                    if (line.StartsWith("! Updated: "))
                    {
                        // The " UTC" suffix is removed before exact parsing with or without a time
                        // of day. AssumeUniversal with AdjustToUniversal gives a UTC-kind value
                        // without shifting the clock time. An unparseable value keeps the earlier
                        // UpdatedUtc.
                        if (DateTime.TryParseExact(
                            line.Substring(11).Replace(" UTC", string.Empty).Trim(),
                            new[] { "d MMM yyyy HH:mm", "d MMM yyyy" },
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                            out var updatedUtc))
                        {
                            this.UpdatedUtc = updatedUtc;
                        }

                        continue;
                    }

                    if (line.StartsWith("! Expires: "))
                    {
                        // "4 days" splits into "4" and "days" and gives four days, while "12
                        // hours" gives twelve hours. Tokens after the second are ignored, and an
                        // unknown unit or non-numeric count leaves Expires unchanged.
                        var split = line.Substring(11).Split(' ');
                        if (split.Length >= 2)
                        {
                            int expiration;
                            var expKind = split[1];
                            if (int.TryParse(split[0], out expiration))
                            {
                                if (expKind == "days")
                                {
                                    this.Expires = TimeSpan.FromDays(expiration);
                                }
                                else if (expKind == "hours")
                                {
                                    this.Expires = TimeSpan.FromHours(expiration);
                                }
                            }
                        }

                        continue;
                    }

                    // Only reached when no header prefix matched, so remaining "!" comments and
                    // bracketed header lines stop here.
                    if (skippedLinePrefixes.Any(r => line.StartsWith(r)))
                    {
                        continue;
                    }

                    // The result is discarded; an unsupported line throws out of the loop, ending
                    // the read with earlier rules already stored.
                    this.AddRule(line);
                }
            }
        }

        /// <summary>
        /// Tests for a URL rule before a body marker, so a line that satisfies both becomes a
        /// BlockingRule.
        /// </summary>
        private Rule ParseRule(string line)
        {
            // ReadFromStream has already dropped such lines, but AddRule called directly depends
            // on this null.
            if (line.StartsWith("!"))
            {
                return null;
            }
            else if (BlockingRule.IsUrlRule(line))
            {
                return new BlockingRule(line);
            }
            else if (ContentFilterRule.HasBodyMarker(line))
            {
                return new ContentFilterRule(line);
            }
            else
            {
                throw new NotSupportedException("not supported rule type");
            }
        }

        /// <summary>
        /// Returns an empty sequence for an invalid request; otherwise matching exceptions decide
        /// whether blocking is suppressed outright or narrowed to generic or specific rules.
        /// </summary>
        public IEnumerable<BlockingRule> FindBlockRules(BlockRuleRequest request)
        {
            if (!request.IsValid)
            {
                return Enumerable.Empty<BlockingRule>();
            }

            // Exceptions with ElementHide or GenericHide set to Include belong to content
            // filtering and are ignored here; the rest must match the request.
            var blockRuleExceptions = this.blockRuleExceptions.Where(r =>
            {
                if ((r.Settings.ElementHide == ExcludeIncludeOption.Include) ||
                    (r.Settings.GenericHide == ExcludeIncludeOption.Include))
                {
                    return false;
                }

                if (!request.IsMatch(r))
                {
                    return false;
                }

                return true;
            }).ToArray();
            // A matching exception with Document set to Include turns off all blocking for this
            // request.
            if (blockRuleExceptions.Any(r => r.Settings.Document == ExcludeIncludeOption.Include))
            {
                return Enumerable.Empty<BlockingRule>();
            }

            // A matching exception that leaves GenericBlock unset acts as a plain allow rule, so
            // nothing is blocked.
            if (blockRuleExceptions.Where(r => r.Settings.GenericBlock == ExcludeIncludeOption.Unset).Any())
            {
                return Enumerable.Empty<BlockingRule>();
            }

            // Include drops generic rules and Exclude keeps only generic ones; if both appear
            // among the exceptions, every rule is dropped.
            var genericBlock = blockRuleExceptions.Any(r => r.Settings.GenericBlock == ExcludeIncludeOption.Include);
            var genericBlockExclude = blockRuleExceptions.Any(r => r.Settings.GenericBlock == ExcludeIncludeOption.Exclude);

            // ToArray evaluates the filter at once, so the caller gets a fixed array rather than a
            // query over the live list.
            var result = this.blockRules.Where(r =>
            {
                if (genericBlock)
                {
                    if (r.IsGeneric)
                    {
                        return false;
                    }
                }

                if (genericBlockExclude)
                {
                    if (!r.IsGeneric)
                    {
                        return false;
                    }
                }

                if (!request.IsMatch(r))
                {
                    return false;
                }

                return true;
            }).ToArray();

            return result;
        }

        /// <summary>
        /// Returns rules only when no matching exception turns element hiding off. Generic-hide
        /// settings narrow the candidates, and matching content filter exceptions then remove rules
        /// with the same body.
        /// </summary>
        public IEnumerable<ContentFilterRule> FindContentFilterRules(ContentFilterRuleRequest request)
        {
            if (!request.IsValid)
            {
                return Enumerable.Empty<ContentFilterRule>();
            }

            // An exception counts only if it does not exclude element hiding and sets at least one
            // of ElementHide, GenericHide or Document.
            var blockRuleExceptions = this.blockRuleExceptions.Where(r =>
            {
                if (r.Settings.ElementHide == ExcludeIncludeOption.Exclude)
                {
                    return false;
                }

                if ((r.Settings.ElementHide == ExcludeIncludeOption.Unset) &&
                    (r.Settings.GenericHide == ExcludeIncludeOption.Unset) &&
                    (r.Settings.Document == ExcludeIncludeOption.Unset))
                {
                    return false;
                }

                if (!request.IsMatch(r))
                {
                    return false;
                }

                return true;
            }).ToArray();
            // Element hiding or whole-document allowance from any such exception suppresses all
            // content filtering.
            if (blockRuleExceptions.Any(r => (r.Settings.ElementHide == ExcludeIncludeOption.Include) ||
                                             (r.Settings.Document == ExcludeIncludeOption.Include)))
            {
                return Enumerable.Empty<ContentFilterRule>();
            }

            // Same narrowing as in FindBlockRules: Include removes generic rules, Exclude keeps
            // only generic ones, and both together leave nothing.
            var genericHide = blockRuleExceptions.Any(r => r.Settings.GenericHide == ExcludeIncludeOption.Include);
            var genericHideExclude = blockRuleExceptions.Any(r => r.Settings.GenericHide == ExcludeIncludeOption.Exclude);
            var result = this.contentFilterRules.Where(r =>
            {
                if (genericHide)
                {
                    if (r.IsGeneric)
                    {
                        return false;
                    }
                }
                
                if (genericHideExclude)
                {
                    if (!r.IsGeneric)
                    {
                        return false;
                    }
                }

                if (!request.IsMatch(r))
                {
                    return false;
                }

                return true;
            }).ToArray();

            // Skips the exception scan when no candidate rule survived.
            if (result.Length == 0)
            {
                return Enumerable.Empty<ContentFilterRule>();
            }

            // Exceptions go through the same generic-hide narrowing and request match as the rules
            // they cancel.
            var contentFilterRuleExceptions = this.contentFilterRuleExceptions.Where(r =>
            {
                if (genericHide)
                {
                    if (r.IsGeneric)
                    {
                        return false;
                    }
                }

                if (genericHideExclude)
                {
                    if (!r.IsGeneric)
                    {
                        return false;
                    }
                }

                if (!request.IsMatch(r))
                {
                    return false;
                }

                return true;
            }).ToArray();

            // A rule is removed when any remaining exception has an equal Body; two rules sharing
            // one body are both removed by a single exception.
            result = result.Where(r => contentFilterRuleExceptions.All(e => e.Body != r.Body)).ToArray();
            return result;
        }
    }
}
