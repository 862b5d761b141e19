namespace Dralevio.Framework.Serialization
{
#region INCLUDED NAMESPACES
    using Dralevio.Framework.Diagnostic;
    using System.IO;
    using System;
#endregion

    /// <summary>
    /// A serializer interface that can serialize graph into a certain serialization format.
    /// </summary>
    public interface IBinarySerializer<T>
    {
        ArraySegment<byte> Serialize(T graph);
        T Deserialize(ArraySegment<byte> bytes);
    }

    /// <summary>
    /// A serializer interface that can serialize objects into UTF-8 encoded text stream.
    /// </summary>
    public interface ITextSerializer
    {
        void Serialize<TValue>(Stream utf8String, TValue value);
        TValue Deserialize<TValue>(Stream utf8String);
        object DeserializeObject(Stream utf8String);
        object Deserialize(Stream utf8String, Type returnType);
    }
}
