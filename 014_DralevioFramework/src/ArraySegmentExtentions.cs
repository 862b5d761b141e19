/*
 * Returns the backing array itself when the segment spans all of it, so writes reach shared
 * storage; otherwise returns a LINQ copy.
 */
using System;
using System.Linq;

namespace Dralevio.Framework {
    public static class ArraySegmentExtentions {
        public static T[] ToArrayOriginalIfPossible<T>(this ArraySegment<T> arraySegment) {
            if (arraySegment.Count == arraySegment.Array.Length) {
                return arraySegment.Array;
            }

            return arraySegment.ToArray();
        }
    }
}
