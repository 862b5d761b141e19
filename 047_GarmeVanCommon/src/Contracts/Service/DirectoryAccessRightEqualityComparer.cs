/*
 * Treats two DirectoryAccessRight instances as equal when their Path strings match under
 * invariant-culture, case-insensitive comparison, and hashes Path with that same comparer so that
 * paths differing only in case land in the same hash bucket.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
    /// <summary>
    /// Compares <see cref="DirectoryAccessRight"/> instances by their path, ignoring the case.
    /// </summary>
    internal sealed class DirectoryAccessRightEqualityComparer : IEqualityComparer<DirectoryAccessRight>
    {
        public bool Equals(DirectoryAccessRight x, DirectoryAccessRight y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            // Rules and InheritanceRules play no part in equality, and a null x.Path throws
            // NullReferenceException here.
            return x.Path.Equals(y.Path, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(DirectoryAccessRight obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Path);
        }
    }
}
