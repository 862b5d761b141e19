/*
 * Convenience layer over the stream methods of ITextSerializer. Serialization goes through a
 * MemoryStream and comes out as a UTF-8 string or a byte segment. Deserialization wraps a string,
 * an array or a segment in a read-only MemoryStream and then calls the stream overloads.
 */
#region

using System;
using System.IO;
using System.Text;

#endregion

namespace Dralevio.Framework.Serialization
{
    public static class TextSerializerExtensions
    {
        public static string Serialize(this ITextSerializer serializer, object graph)
        {
            Microsoft.Requires.NotNull(graph, nameof(graph));

            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, graph);
                // GetBuffer returns the whole internal buffer, which is usually longer than the
                // data, so only the first Length bytes are decoded.
                return Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        public static ArraySegment<byte> SerializeAsBytes(this ITextSerializer serializer, object graph)
        {
            Microsoft.Requires.NotNull(graph, nameof(graph));

            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, graph);
                // No copy is made: the segment points into the stream's internal buffer, limited
                // to the written length. For example, 37 bytes written into a 256-byte buffer give
                // a segment with Count 37.
                return new ArraySegment<byte>(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        public static T Deserialize<T>(this ITextSerializer serializer, string data)
        {
            Microsoft.Requires.NotNull(serializer, nameof(serializer));
            Microsoft.Requires.NotNull(data,       nameof(data));

            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(data), false))
            {
                return serializer.Deserialize<T>(ms);
            }
        }

        public static T Deserialize<T>(this ITextSerializer serializer, byte[] data)
        {
            Microsoft.Requires.NotNull(serializer, nameof(serializer));
            Microsoft.Requires.NotNull(data,       nameof(data));

            using (var ms = new MemoryStream(data, false))
            {
                return serializer.Deserialize<T>(ms);
            }
        }

        public static T Deserialize<T>(this ITextSerializer serializer, ArraySegment<byte> data)
        {
            Microsoft.Requires.NotNull(serializer, nameof(serializer));
            // A default ArraySegment has a null Array and is rejected here.
            Microsoft.Requires.NotNull(data.Array, nameof(data));

            // The stream reads only the Offset to Offset+Count window of the array, without
            // copying it.
            using (var ms = new MemoryStream(data.Array, data.Offset, data.Count, false))
            {
                return serializer.Deserialize<T>(ms);
            }
        }

        /// <summary>
        /// Unlike the overloads above, this one checks neither argument.
        /// </summary>
        public static object Deserialize(this ITextSerializer serializer, string data, Type targetType)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(data), false))
            {
                return serializer.Deserialize(ms, targetType);
            }
        }
    }
}
