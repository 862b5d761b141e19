/*
 * Small helpers for lists and arrays that check their arguments: each throws ArgumentNullException
 * on a null input instead of treating it as empty.
 */
using System;
using System.Collections.Generic;

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal static class CollectionChecks
{
    internal static bool HasItems<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        return list.Count != 0;
    }

    internal static bool HasItemsArray<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }

        return array.Length != 0;
    }

    /// <summary>
    /// An empty array yields default(T), so for an empty int array the result is 0, which cannot be
    /// told apart from an array whose first element is 0.
    /// </summary>
    internal static T FirstElementOrDefault<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }

        if (array.Length == 0)
        {
            return default(T);
        }

        return array[0];
    }

    internal static bool ByteArraysEqual(byte[] first, byte[] second)
    {
        if (first == null || second == null)
        {
            throw new ArgumentNullException();
        }

        // The same reference is equal without scanning; otherwise the lengths must match before
        // the loop, which returns false at the first differing byte.
        if (first == second)
        {
            return true;
        }

        if (first.Length != second.Length)
        {
            return false;
        }

        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }

        return true;
    }

    internal static T FirstListElementOrDefault<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        // Same contract as FirstElementOrDefault: an empty list gives default(T).
        if (list.Count <= 0)
        {
            return default(T);
        }

        return list[0];
    }
}
