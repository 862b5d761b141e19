/*
 * Pairs a UrlFilter with an access flag. Matching, validity, priority and state expansion are all
 * handed to the wrapped filter.
 */
using System;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.ObjectModelAccess
{
    public class ObjectModelUrlFilter : IEquatable<ObjectModelUrlFilter>, IUrlFilter
    {
        public UrlFilter Filter = new UrlFilter();
        public bool HasAccess;

        public long Priority
        {
            get { return Filter.Priority; }
        }

        /// <summary>
        /// Two filters are equal when their access flags match and their wrapped filters compare
        /// equal. A null other compares unequal.
        /// </summary>
        public bool Equals(ObjectModelUrlFilter other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other == null)
                return false;
            return HasAccess == other.HasAccess && Filter.Equals(other.Filter);
        }

        public bool IsMatching(Uri uri)
        {
            return Filter.IsMatching(uri);
        }

        public bool IsValid
        {
            // Reports false instead of throwing when the public Filter field has been set to null.
            get { return Filter?.IsValid ?? false; }
        }

        public void EnsureState(Func<string, string> valueExpander)
        {
            Filter.EnsureState(valueExpander);
        }

        public bool Equals(IUrlFilter other)
        {
            // Any argument that is not an ObjectModelUrlFilter becomes null through the cast, so
            // it compares unequal.
            return Equals(other as ObjectModelUrlFilter);
        }
    }
}
