/*
 * Helpers for sequences of byte segments: Merge concatenates them into one new array, and Copy
 * fills a destination segment from them in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Framework
{
  public static class IEnumerableExtensionscs
  {
    public static byte[] Merge(this IEnumerable<ArraySegment<byte>> segments)
    {
      // The sequence is enumerated twice, first to size the buffer and then to copy, so it must
      // yield the same segments both times.
      var buffer = new byte[segments.Sum(segment => segment.Count)];

      var offset = 0;

      foreach (var segment in segments)
      {
        Buffer.BlockCopy(segment.Array, segment.Offset, buffer, offset, segment.Count);
        offset += segment.Count;
      }

      return buffer;
    }

    public static int Copy(this IEnumerable<ArraySegment<byte>> source, ArraySegment<byte> destination)
    {
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }

      var bytesCopied = 0;

      foreach (var segment in source)
      {
        // Clamps each copy to the room left: segments of 4 and 6 bytes into an 8-byte destination
        // copy 4 and then 4, and return 8; any later segments copy 0 bytes.
        var bytesToCopy = Math.Min(segment.Count, destination.Count - bytesCopied);

        Buffer.BlockCopy(segment.Array, segment.Offset, destination.Array, destination.Offset + bytesCopied, bytesToCopy);

        bytesCopied += bytesToCopy;
      }

      return bytesCopied;
    }
  }
}
