/*
 * Pairs a UrlFilter with a fullscreen flag, handing matching, validity and value expansion to the
 * wrapped filter. Its priority stays 0.
 */
using System;
using Newtonsoft.Json;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    public class UrlFullscreenFilter : IEquatable<UrlFullscreenFilter>, IUrlFilter, IEquatable<IUrlFilter>
    {
        public UrlFilter Filter = new UrlFilter();
        public bool Fullscreen;
        public long Priority => 0;

        public bool Equals(UrlFullscreenFilter other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other is null) return false;
            // Two filters are equal when the flag matches and the wrapped filters are equal.
            return Fullscreen == other.Fullscreen && Filter.Equals(other.Filter);
        }
        
        public bool IsMatching(Uri uri) => Filter.IsMatching(uri);

        public bool IsValid => Filter?.IsValid ?? false;

        public void EnsureState(Func<string, string> valueExpander) => Filter.EnsureState(valueExpander);

        /// <summary>
        /// Any other IUrlFilter type becomes null under the cast and so compares unequal.
        /// </summary>
        public bool Equals(IUrlFilter other) => Equals(other as UrlFullscreenFilter);
    }
}
