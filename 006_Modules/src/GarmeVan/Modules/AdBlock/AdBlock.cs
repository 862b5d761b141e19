/*
 * Keeps an ordered collection of named ad-blocking rule sets, each backed by a list file cached on
 * disk, and matches block and content-filter requests against them. Loading a set first registers
 * an entry under a shared lock. It then downloads the list or reuses the cached file, parses it on
 * a worker thread and appends any inline rules. Queries walk every entry in load order and turn
 * matches into results. The cache file name is a hash of the set's name and URL, which lets files
 * no loaded set uses be found and deleted later.
 */
using GarmeVan.Adblock.Rules;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.AdBlock;
using GarmeVan.Modules.Contracts.Environment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace GarmeVan.Modules.AdBlock
{
    public class AdBlock : IAdBlock
    {
        /// <summary>
        /// Resolved once in the constructor. Every cached list lives directly in this folder, and
        /// the cleanup pass deletes any file here that it does not recognise.
        /// </summary>
        private readonly string cacheDirectory;
        /// <summary>
        /// Guards the entry list and also each entry's RuleList and descriptor fields. Monitor
        /// locks are reentrant, so FindItem can take it again while the same thread already holds
        /// it.
        /// </summary>
        private readonly object ruleSetsLock = new object();
        private readonly List<RuleSetEntry> ruleSets = new List<RuleSetEntry>();

        public AdBlock(IEnvironment environment, GarmeVan.Configuration.GarmeVanConfig config)
        {
            // The path comes from a resource format string filled with the active session store
            // variable, then expanded by the environment. The folder is created up front so later
            // writes and the directory listing do not fail on a missing folder.
            this.cacheDirectory = environment.Expand(string.Format(StringResolver.GetString(-1889600977), WellKnownEnvironmentVariables.ActiveSessionStore), null);
            if (!Directory.Exists(this.cacheDirectory))
            {
                Directory.CreateDirectory(this.cacheDirectory);
            }
        }

        public ExistingRuleSetDescriptor[] RuleSets
        {
            get
            {
                lock (this.ruleSetsLock)
                {
                    // Copies the descriptors into a new array while holding the lock, so callers
                    // can iterate it while sets are added or removed.
                    return (from a in this.ruleSets
                            select a.Descriptor).ToArray<ExistingRuleSetDescriptor>();
                }
            }
        }

        public async Task<ExistingRuleSetDescriptor> LoadRuleSetAsync(AdBlockRuleSetConfig descriptor)
        {
            RuleSetEntry ruleSetEntry;
            // Sets are keyed by name only: a second call with a known name returns the existing
            // descriptor and ignores its URL and inline rules. The entry is added before any
            // download, so a concurrent call for the same name gets this descriptor even while its
            // file is still loading.
            lock (this.ruleSetsLock)
            {
                ruleSetEntry = this.FindItem(descriptor);
                if (ruleSetEntry != null)
                {
                    return ruleSetEntry.Descriptor;
                }
                ruleSetEntry = new RuleSetEntry
                {
                    Descriptor = new ExistingRuleSetDescriptor
                    {
                        DownloadUrl = descriptor.DownloadUrl,
                        Name = descriptor.Name,
                        AllowUpdate = descriptor.AllowUpdate
                    }
                };
                this.ruleSets.Add(ruleSetEntry);
            }
            // A set without a URL has no cached file and holds only its inline rules.
            if (!string.IsNullOrEmpty(descriptor.DownloadUrl))
            {
                try
                {
                    await this.EnsurePersistedAsync(ruleSetEntry);
                }
                catch
                {
                    // If the first fetch or parse fails, the half-built entry is removed so a
                    // later call with the same name can retry. The exception still reaches the
                    // caller.
                    lock (this.ruleSetsLock)
                    {
                        this.ruleSets.Remove(ruleSetEntry);
                    }
                    throw;
                }
            }
            if (descriptor.Rules != null && descriptor.Rules.Length != 0)
            {
                // Inline rules are appended after the file's rules, under the lock because queries
                // may be reading the same RuleList.
                lock (this.ruleSetsLock)
                {
                    foreach (string rule in descriptor.Rules)
                    {
                        ruleSetEntry.Rules.AddRule(rule);
                    }
                }
            }
            return ruleSetEntry.Descriptor;
        }

        public void RemoveRuleSet(AdBlockRuleSetConfig descriptor)
        {
            lock (this.ruleSetsLock)
            {
                // When no name matches, FindItem yields null and Remove finds nothing to drop, so
                // unknown names are ignored.
                RuleSetEntry ruleSet = this.FindItem(descriptor);
                this.ruleSets.Remove(ruleSet);
            }
        }

        public BlockingRuleResult[] FindBlockRules(BlockRuleRequest request)
        {
            List<BlockingRuleResult> results = new List<BlockingRuleResult>();
            // Results follow the load order of the sets, then each set's own match order, which
            // FindBlockRule relies on.
            lock (this.ruleSetsLock)
            {
                foreach (RuleSetEntry ruleSetEntry in this.ruleSets)
                {
                    results.AddRange(this.Blockers(ruleSetEntry.Rules.FindBlockRules(request)));
                }
            }
            return results.ToArray();
        }

        private IEnumerable<BlockingRuleResult> Blockers(IEnumerable<BlockingRule> rules)
        {
            foreach (BlockingRule blockingRule in rules)
            {
                // A matching rule with no rewrite setting blocks outright. One with a rewrite
                // becomes a redirect only if RewriteDirective maps it; otherwise the match
                // produces no result.
                if (blockingRule.Settings.Rewrite == null)
                {
                    yield return new BlockingRuleResult
                    {
                        Block = true
                    };
                }
                else if (this.RewriteDirective(blockingRule.Settings.Rewrite) != null)
                {
                    yield return new BlockingRuleResult
                    {
                        RewriteUri = this.RewriteDirective(blockingRule.Settings.Rewrite)
                    };
                }
            }
        }

        private string RewriteDirective(string settings)
        {
            if (settings == null)
            {
                return null;
            }
            // Accepts only settings that begin with a fixed prefix. The first 13 characters are
            // dropped and the rest is compared with a fixed set of resource names, each mapped to
            // a replacement; unknown names give null.
            if (!settings.StartsWith(StringResolver.GetString(-1889600971)))
            {
                return null;
            }
            string resource = settings.Substring(13);
            if (resource == StringResolver.GetString(-1889601023))
            {
                return StringResolver.GetString(-1889600828);
            }
            if (resource == StringResolver.GetString(-1889601006))
            {
                return StringResolver.GetString(-1889600650);
            }
            if (resource == StringResolver.GetString(-1889600925))
            {
                return StringResolver.GetString(-1889600735);
            }
            if (resource == StringResolver.GetString(-1889600909))
            {
                return StringResolver.GetString(-1889600601);
            }
            if (resource == StringResolver.GetString(-1889600957))
            {
                return StringResolver.GetString(-1889600740);
            }
            if (resource == StringResolver.GetString(-1889600942))
            {
                return StringResolver.GetString(-1889600620);
            }
            // Three different resource names share one replacement.
            if (resource == StringResolver.GetString(-1889600844) || resource == StringResolver.GetString(-1889600866) || resource == StringResolver.GetString(-1889600800))
            {
                return StringResolver.GetString(-1889600555);
            }
            return null;
        }

        private IEnumerable<ContentFilterRuleResult> Filters(IEnumerable<ContentFilterRule> rules)
        {
            foreach (ContentFilterRule rule in rules)
            {
                yield return new ContentFilterRuleResult
                {
                    Content = rule.Body,
                    Type = rule.BodyType
                };
            }
        }

        public BlockingRuleResult FindBlockRule(BlockRuleRequest request)
        {
            // Returns the first result across all sets, whether a block or a rewrite, or null when
            // nothing matched.
            return this.FindBlockRules(request).FirstOrDefault();
        }

        public ContentFilterRuleResult[] FindContentFilterRules(ContentFilterRuleRequest request)
        {
            List<ContentFilterRuleResult> results = new List<ContentFilterRuleResult>();
            lock (this.ruleSetsLock)
            {
                foreach (RuleSetEntry ruleSetEntry in this.ruleSets)
                {
                    results.AddRange(this.Filters(ruleSetEntry.Rules.FindContentFilterRules(request)));
                }
            }
            return results.ToArray();
        }

        public IStreamableContentFilterRules FindStreamableContentFilterRules(ContentFilterRuleRequest request)
        {
            ContentFilterRuleResult[] rules = this.FindContentFilterRules(request);
            // Returns null rather than an empty wrapper when no set has a matching filter.
            if (rules.Length != 0)
            {
                return new StreamableContentFilterRules(rules);
            }
            return null;
        }

        private async Task EnsurePersistedAsync(RuleSetEntry ruleSet)
        {
            // On first load, the cache path is derived from the set's name and URL. An existing
            // file is parsed instead of being downloaded. A missing file is downloaded, which also
            // parses it, and the expiry check is then skipped.
            if (ruleSet.Descriptor.LocalFilePath == null)
            {
                string localFilePath = Path.Combine(this.cacheDirectory, this.LocalFileName(ruleSet.Descriptor));
                if (!File.Exists(localFilePath))
                {
                    await this.DownloadRuleSetAsync(ruleSet);
                    return;
                }
                else
                {
                    ruleSet.Descriptor.LocalFilePath = localFilePath;
                    await this.LoadRuleSetAsync(ruleSet);
                }
            }
            // Refreshes only when updates are allowed and an expiry has been computed. A failed
            // refresh is swallowed, so the set keeps the rules it already parsed from the cached
            // file.
            if (ruleSet.Descriptor.AllowUpdate && ruleSet.Descriptor.ExpiresUtc != default(DateTime))
            {
                if (DateTime.UtcNow > ruleSet.Descriptor.ExpiresUtc)
                {
                    try
                    {
                        await this.DownloadRuleSetAsync(ruleSet);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private async Task DownloadRuleSetAsync(RuleSetEntry ruleSet)
        {
            // A Redirect value held by the entry's RuleList takes precedence over the configured
            // download URL.
            string url = ruleSet.Rules?.Redirect;
            if (url == null)
            {
                url = ruleSet.Descriptor.DownloadUrl;
            }
            string filePath = Path.Combine(this.cacheDirectory, this.LocalFileName(ruleSet.Descriptor));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.KeepAlive = false;
            // The response is fetched synchronously, read as UTF-8 text and written over the cache
            // file. The path is published under the lock before parsing, because the loader reads
            // it.
            using (WebResponse response = request.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        string content = await streamReader.ReadToEndAsync();
                        File.WriteAllText(filePath, content);
                        lock (this.ruleSetsLock)
                        {
                            ruleSet.Descriptor.LocalFilePath = filePath;
                        }
                    }
                }
            }
            // Calls the private overload that takes the entry, not the public one that takes a
            // config.
            await this.LoadRuleSetAsync(ruleSet);
        }

        private Task LoadRuleSetAsync(RuleSetEntry ruleSet)
        {
            // Parsing runs on a worker thread but holds the lock throughout, so queries wait
            // rather than see a half-filled list. Clear runs first so that a refresh replaces the
            // rules instead of appending to them.
            return Task.Run(delegate ()
            {
                lock (this.ruleSetsLock)
                {
                    ruleSet.Rules.Clear();
                    ruleSet.Rules.ReadFromFile(ruleSet.Descriptor.LocalFilePath);
                    // The update time falls back to the file's last write time. With the 14-day
                    // default, a list written three days ago that states no expiry expires eleven
                    // days from now.
                    ruleSet.Descriptor.UpdatedUtc = ruleSet.Rules.UpdatedUtc ?? new FileInfo(ruleSet.Descriptor.LocalFilePath).LastWriteTimeUtc;
                    ruleSet.Descriptor.ExpiresUtc = ruleSet.Descriptor.UpdatedUtc + (ruleSet.Rules.Expires ?? TimeSpan.FromDays(14.0));
                    ruleSet.Descriptor.Version = ruleSet.Rules.Version;
                    ruleSet.Descriptor.RuleCount = ruleSet.Rules.RuleCount;
                }
            });
        }

        private RuleSetEntry FindItem(AdBlockRuleSetConfig descriptor)
        {
            lock (this.ruleSetsLock)
            {
                // String equality here is ordinal and case-sensitive, and the first match wins.
                return (from a in this.ruleSets
                        where a.Descriptor.Name == descriptor.Name
                        select a).FirstOrDefault<RuleSetEntry>();
            }
        }

        /// <summary>
        /// Also receives ExistingRuleSetDescriptor values from the callers here. Sets without a URL
        /// have no file name, and the cleanup filters those out.
        /// </summary>
        private string LocalFileName(AdBlockRuleSetConfig descriptor)
        {
            if (descriptor.DownloadUrl == null)
            {
                return null;
            }
            MD5 md = MD5.Create();
            StringBuilder result;
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Hashing the name plus the URL gives the same URL under two names two separate
                // files. The 16 MD5 bytes are each formatted with a resource format string.
                string value = descriptor.Name + descriptor.DownloadUrl;
                foreach (byte b in md.ComputeHash(Encoding.UTF8.GetBytes(value)))
                {
                    stringBuilder.Append(b.ToString(StringResolver.GetString(-1889601442)));
                }
                result = stringBuilder;
            }
            finally
            {
                if (md != null)
                {
                    md.Dispose();
                }
            }
            return string.Format(StringResolver.GetString(-1889601449), result);
        }

        public Task DeleteObsoleteCachedRuleSetsAsync()
        {
            return Task.Run(delegate ()
            {
                lock (this.ruleSetsLock)
                {
                    // Collects the names of files used by the loaded sets. Every other file in the
                    // cache folder is deleted, including files this class did not create. Holding
                    // the lock stops a set from being added mid-scan.
                    string[] keepFiles = (from a in this.ruleSets
                                          select this.LocalFileName(a.Descriptor)).Where(a => a != null).ToArray<string>();
                    foreach (string path in Directory.GetFiles(this.cacheDirectory))
                    {
                        if (!keepFiles.Contains(Path.GetFileName(path)))
                        {
                            File.Delete(path);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Pairs the public descriptor with its parsed rules. Rules starts empty, so a set with
        /// only inline rules needs no file.
        /// </summary>
        private sealed class RuleSetEntry
        {
            public ExistingRuleSetDescriptor Descriptor;
            public RuleList Rules = new RuleList();
        }
    }
}
