using System;

namespace Dralevio.Common.Serialization
{
    /// <summary>Turns objects into bytes and back.</summary>
    public interface IBinarySerializer
    {
        byte[] Serialize(object ak_Value);
        object Deserialize(byte[] ak_Data);
        byte[] Serialize(Type ak_Type, object ak_Value);
        object Deserialize(Type ak_Type, byte[] ak_Data);
    }

    /// <summary>Creates serializers.</summary>
    public interface ISerializerFactory
    {
        IBinarySerializer Create();
    }
}
