using Microsoft.Win32;

namespace GarmeVan.Common.Service
{
    internal sealed class Utils
    {
        /// <summary>
        /// Calculates the Fowler-Noll-Vo hash for the specified input string.
        /// </summary>
        /// <param name="data">For performance the <paramref name="data"/> should not be too long.</param>
        /// <returns></returns>
        internal static uint Fnv1a32(string data)
        {
            uint hash = 0;
            const uint FnvPrime = unchecked(16777619u);

            if (data != null)
            {
                hash = unchecked(2166136261u);
                foreach (var c in data)
                {
                    hash = (c ^ hash) * FnvPrime;
                }
            }
            return hash;
        }
    }
}
