/*
 * Describes a named web page automation: URL filters, optional page blocking and a list of steps.
 * It is exposed through the IUrlFilter contract with priority 0.
 */
using System;
using System.Linq;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebPageAutomations
{
    public class Automation : IEquatable<Automation>, IUrlFilter, IEquatable<IUrlFilter>
    {
        public bool BlockPage;
        public string BlockPageUrl;
        public UrlFilter[] Filters = Array.Empty<UrlFilter>();
        public string Name;

        public AutomationStepConfig[] Steps { get; set; }
        public long Priority => 0;

        /// <summary>
        /// Identity is the Name only, so filters, steps and block settings do not affect equality.
        /// </summary>
        public bool Equals(Automation other)
        {
            if (ReferenceEquals(this, other))
                return true;
            return other is null ? false : Name == other.Name;
        }

        /// <summary>
        /// Matches when any filter matches, so an empty filter list matches nothing.
        /// </summary>
        public bool IsMatching(Uri uri) => Filters.Any(x => x.IsMatching(uri));

        /// <summary>
        /// Valid when every filter is valid, so an empty filter list counts as valid.
        /// </summary>
        public bool IsValid => Filters.All(x => x.IsValid);
        public void EnsureState(Func<string, string> valueExpander)
        {
            foreach (var x in Filters)
                x.EnsureState(valueExpander);
        }

        public bool Equals(IUrlFilter other) => Equals(other as Automation);
    }
}
