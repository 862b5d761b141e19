/*
 * Wraps a UrlFilter with block and authorized-user flags and hands matching, validity, priority
 * and value expansion to the wrapped filter.
 */
using System;
using Newtonsoft.Json;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    public class UrlBlockFilter : IEquatable<UrlBlockFilter>, IUrlFilter, IEquatable<IUrlFilter>
    {
        public bool Block;
        public UrlFilter Filter = new UrlFilter();
        public bool NeedsAuthorizedUser;
        public long Priority => Filter.Priority;

        public bool Equals(UrlBlockFilter other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other is null) return false;
            // All three fields must agree; the wrapped filters are compared with UrlFilter.Equals,
            // so Filter must be non-null on this side.
            return NeedsAuthorizedUser == other.NeedsAuthorizedUser && Block == other.Block && Filter.Equals(other.Filter);
        }
        
        public bool IsMatching(Uri uri) => Filter.IsMatching(uri);

        /// <summary>
        /// A null Filter counts as invalid instead of throwing, whereas Priority, IsMatching and
        /// EnsureState dereference it.
        /// </summary>
        public bool IsValid => Filter?.IsValid ?? false;

        public void EnsureState(Func<string, string> valueExpander) => Filter.EnsureState(valueExpander);

        public bool Equals(IUrlFilter other) => Equals(other as UrlBlockFilter);
    }
}
