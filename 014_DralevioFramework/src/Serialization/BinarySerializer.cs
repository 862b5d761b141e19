/*
 * Adapts an ITextSerializer to the IBinarySerializer<T> contract. Both directions go through the
 * text serializer's byte-based extension methods, with the value type fixed to T.
 */
#region

using System;
using System.Diagnostics;

#endregion

namespace Dralevio.Framework.Serialization
{
    public class BinarySerializer<T> : IBinarySerializer<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITextSerializer _textSerializer;

        public BinarySerializer(ITextSerializer textSerializer)
        {
            Microsoft.Requires.NotNull(textSerializer, nameof(textSerializer));

            _textSerializer = textSerializer;
        }

        public T Deserialize(ArraySegment<byte> bytes)
        {
            return _textSerializer.Deserialize<T>(bytes);
        }

        public ArraySegment<byte> Serialize(T graph)
        {
            // The segment covers only the bytes actually written, not the whole buffer behind it.
            return _textSerializer.SerializeAsBytes(graph);
        }
    }
}
