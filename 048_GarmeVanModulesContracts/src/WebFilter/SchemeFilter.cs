/*
 * URL filter that matches on the scheme alone, case-insensitively, and is equal to another scheme
 * filter when Scheme and Block agree.
 */
using System;
using Newtonsoft.Json;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    public class SchemeFilter : IEquatable<SchemeFilter>, IUrlFilter, IEquatable<IUrlFilter>
    {
        public bool Block;
        public bool Log = true;
        public string Scheme;
        public bool ShowBlockDialog = true;
        /// <summary>
        /// Fixed at 0, whatever the scheme.
        /// </summary>
        public long Priority => 0;
        public bool Equals(SchemeFilter other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other is null) return false;
            return Scheme == other.Scheme && Block == other.Block;
        }
        
        /// <summary>
        /// A null uri compares Scheme against null and fails; Scheme itself must be non-null, which
        /// IsValid reports.
        /// </summary>
        public bool IsMatching(Uri uri) => Scheme.Equals(uri?.Scheme, StringComparison.InvariantCultureIgnoreCase);

        public bool IsValid => Scheme != null;
        /// <summary>
        /// Does nothing, and Scheme is used as stored.
        /// </summary>
        public void EnsureState(Func<string, string> valueExpander) { }

        public bool Equals(IUrlFilter other) => Equals(other as SchemeFilter);
    }
}
