using System;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// Defines a window rule.
    /// </summary>
    public interface IWindowRule : IEquatable<IWindowRule>, IComparable<IWindowRule>
    {
        /// <summary>
        /// Gets the filter for the window.
        /// </summary>
        WindowFilter Filter { get; }

        /// <summary>
        /// Gets the priority.
        /// </summary>
        long Priority { get; }

        /// <summary>
        /// Gets a value indicating whether to consider the rule only once until it matches.
        /// </summary>
        bool UseOnlyOnce { get; }
    }
}
