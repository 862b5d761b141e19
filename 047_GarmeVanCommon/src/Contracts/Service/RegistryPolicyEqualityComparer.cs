/*
 * Treats two RegistryPolicy instances as equal when their Id strings match by ordinal,
 * case-sensitive comparison, ignoring Key and Value.
 */
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
    /// <summary>
    /// Compares <see cref="RegistryPolicy"/> instances by their identifier.
    /// </summary>
    internal sealed class RegistryPolicyEqualityComparer : IEqualityComparer<RegistryPolicy>
    {
        public bool Equals(RegistryPolicy x, RegistryPolicy y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(RegistryPolicy obj)
        {
            // Null objects and null Ids both hash to 0, which agrees with Equals, where two null
            // Ids compare equal through ==.
            if (obj == null || obj.Id == null)
            {
                return 0;
            }
            return obj.Id.GetHashCode();
        }
    }
}
