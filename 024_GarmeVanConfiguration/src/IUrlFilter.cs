using System;

namespace GarmeVan.Configuration
{
    public interface IUrlFilter : IEquatable<IUrlFilter>
    {
        /// <summary>
        /// Gets a natural order value that indicates the order in which the filter shall be applied compared to other URL filters.
        /// </summary>
        long Priority { get; }

        /// <summary>
        /// Gets whether the filter is valid or not.
        /// </summary>
        bool IsValid { get; }

        bool IsMatching(Uri uri);

        /// <summary>
        /// Ensures that the filter is in a valid state by evaluating all necessary expressions/patterns.
        /// </summary>
        /// <param name="valueExpander">Function to evaluate the expressions/pattern. If null, the result of the value expander remains unspecified.</param>
        void EnsureState(Func<string, string> valueExpander);

    }
}
