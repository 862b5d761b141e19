/*
 * Helpers that check their argument for null, then tell whether a list has items or return an
 * array's first element.
 */
using System;
using System.Collections.Generic;

/// <summary>
///     Provides helpers for collections.
/// </summary>
internal static class CollectionHelpers
{
    internal static bool HasItems<T>(List<T> items)
    {
        if (items == null)
            throw new ArgumentNullException();
        return items.Count != 0;
    }

    internal static T FirstElement<T>(T[] items)
    {
        if (items == null)
            throw new ArgumentNullException();
        // An empty array yields default(T), for example 0 or null.
        return items.Length != 0 ? items[0] : default;
    }
}
