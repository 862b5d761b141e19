/*
 * Maps paths to other paths through an ordered list of remappings, then expands the result through
 * the environment. The constructor loads the configured remappings, hooks Resolve into SVG image
 * file loading, and then clears the SVG helper cache. All list access goes through syncRoot. The
 * lock is re-entrant, so AddRemappings can call AddRemapping while holding it.
 */
namespace GarmeVan.Modules.PathResolver
{
    public class PathResolver : GarmeVan.Modules.Contracts.PathResolver.IPathResolver
    {
        private readonly GarmeVan.Modules.Contracts.Environment.IEnvironment environment;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Kept in insertion order. Resolve takes the first entry whose pattern matches, so order
        /// decides which of several matching remappings wins.
        /// </summary>
        private readonly System.Collections.Generic.List<GarmeVan.Configuration.PathRemappingConfig> remappings = new System.Collections.Generic.List<GarmeVan.Configuration.PathRemappingConfig>();

        public PathResolver(GarmeVan.Modules.Contracts.Environment.IEnvironment environment, GarmeVan.Configuration.GarmeVanConfig config)
        {
            this.environment = environment;
            // A null PathRemappings array makes the foreach in AddRemappings throw, so the config
            // must supply an array, which may be empty.
            this.AddRemappings(config.PathRemappings);
            GarmeVan.WPF.Controls.SvgImage.FileSourceRemapping += new System.Func<string, string>(this.ResolveSvgPath);
            GarmeVan.WPF.SvgHelper.ClearCache();
        }

        private string ResolveSvgPath(string path)
        {
            return this.Resolve(path);
        }

        public GarmeVan.Configuration.PathRemappingConfig[] Remappings
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Returns a copy, so callers can enumerate it while other threads add or
                    // remove remappings.
                    return this.remappings.ToArray();
                }
            }
        }

        public string Resolve(string path)
        {
            string resolved;
            lock (this.syncRoot)
            {
                GarmeVan.Configuration.PathRemappingConfig remapping = this.FindRemapping(path);
                string target = null;
                if ((remapping != null))
                {
                    target = remapping.To;
                }

                // No match, or a match whose To is null, leaves the path unchanged. For example,
                // with no remappings, Resolve("x") returns the environment expansion of "x".
                if ((target == null))
                {
                    target = path;
                }

                resolved = target;
            }

            // Expansion runs outside the lock and only on the chosen target string.
            return this.environment.Expand(resolved, null);
        }

        public void AddRemapping(GarmeVan.Configuration.PathRemappingConfig remapping)
        {
            lock (this.syncRoot)
            {
                // Removing first keeps From unique, compared case-insensitively. A re-added
                // remapping moves to the end of the list, which lowers its priority in Resolve.
                this.RemoveRemapping(remapping.From);
                this.remappings.Add(remapping);
            }
        }

        public void AddRemappings(GarmeVan.Configuration.PathRemappingConfig[] remappings)
        {
            lock (this.syncRoot)
            {
                foreach (GarmeVan.Configuration.PathRemappingConfig remapping in remappings)
                {
                    this.AddRemapping(remapping);
                }
            }
        }

        public void RemoveRemapping(string fromPath)
        {
            lock (this.syncRoot)
            {
                GarmeVan.Configuration.PathRemappingConfig existing = System.Linq.Enumerable.FirstOrDefault<GarmeVan.Configuration.PathRemappingConfig>(this.remappings, r => r.From.Equals(fromPath, System.StringComparison.InvariantCultureIgnoreCase));
                if ((existing == null))
                {
                    return;
                }

                this.remappings.Remove(existing);
            }
        }

        private GarmeVan.Configuration.PathRemappingConfig FindRemapping(string fromPath)
        {
            // Matches through FromTextScanner, not by comparing From as RemoveRemapping does.
            return System.Linq.Enumerable.FirstOrDefault<GarmeVan.Configuration.PathRemappingConfig>(this.remappings, r => r.FromTextScanner.IsMatch(fromPath));
        }
    }
}
