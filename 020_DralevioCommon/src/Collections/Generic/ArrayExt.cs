/*
 * Extension methods that return a new array with one element appended, with the first occurrence
 * of a value removed, or with every element matching a predicate removed. The input array is never
 * modified. When nothing matches, both removal methods return the same array instance, so no
 * allocation happens.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Collections.Generic {
  /******************************************************************************/
  public static class ArrayExt {
    /************************************************************************/
    /// <summary>
    /// Adds a single element to the array.
    /// </summary>
    static public T[] Add<T>(this T[] array, T elem) {
      // Each call allocates and copies the whole array, so appending n items one by one copies
      // O(n²) elements. For example, [a,b].Add(c) gives a new [a,b,c].
      T[] lk_NewArray = new T[array.Length + 1];
      Array.Copy(array, lk_NewArray, array.Length);
      lk_NewArray[lk_NewArray.Length - 1] = elem;
      return lk_NewArray;
    }

    /************************************************************************/
    static public T[] RemoveFirst<T>(this T[] array, T elem) {
      var li_Index = Array.IndexOf(array, elem);
      // Not found returns the original instance, not a copy.
      if (li_Index == -1)
        return array;
      var lk_NewArray = new T[array.Length - 1];
      // Copies the part before the match, then shifts the part after it down by one. For example,
      // removing b at index 1 from [a,b,c] copies a, then copies c from index 2 to index 1.
      if (li_Index != 0)
        Array.Copy(array, 0, lk_NewArray, 0, li_Index);
      if (li_Index != array.Length - 1)
        Array.Copy(array, li_Index + 1, lk_NewArray, li_Index, array.Length - 1 - li_Index);
      return lk_NewArray;
    }  // RemoveFirst

    /************************************************************************/
    static public T[] RemoveAll<T>(this T[] array, Predicate<T> match) {
      // -1 is a sentinel before the first element, so the gap before the first match is counted
      // like every other gap.
      var lk_Matches = new List<int>(3) { -1 };
      var li_Index = Array.FindIndex(array, match);
      while (li_Index != -1) {
        lk_Matches.Add(li_Index);
        // A match at the last index ends the search here instead of starting another scan.
        if (li_Index != array.Length - 1)
          li_Index = Array.FindIndex(array, li_Index + 1, match);
        else
          li_Index = -1;
      }
      if (lk_Matches.Count == 1)
        return array;
      // Count includes the -1 sentinel, hence the +1. For length 5 with matches at 1 and 3, the
      // list is [-1,1,3] and the new length is 5-3+1=3.
      var lk_NewArray = new T[array.Length - lk_Matches.Count + 1];
      // before first match
      li_Index = 0;
      // End sentinel, so the gap after the last match is copied too. The list becomes [-1,1,3,5].
      lk_Matches.Add(array.Length);
      for (var li_Copy = 0; li_Copy != lk_Matches.Count - 1; ++li_Copy) {
        // Elements strictly between two consecutive matches. For [-1,1,3,5] the gaps are 1,1,1,
        // starting at source indexes 0, 2 and 4.
        var li_Count = lk_Matches[li_Copy + 1] - lk_Matches[li_Copy] - 1;
        if (li_Count != 0)
          Array.Copy(array, lk_Matches[li_Copy] + 1, lk_NewArray, li_Index, li_Count);
        li_Index += li_Count;
      }
      return lk_NewArray;
    }  // RemoveAll
  }  // class ArrayExt
}  // namespace Dralevio.Common.Collections.Generic
