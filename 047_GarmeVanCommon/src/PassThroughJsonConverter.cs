/*
 * Accepts every type and hands both reading and writing straight back to the serializer for the
 * given type, so values go through the serializer's own handling.
 */
using System;
using Newtonsoft.Json;

internal sealed class PassThroughJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
        return serializer.Deserialize(reader, objectType);
    }

    public override bool CanRead => true;

    public override bool CanConvert(Type objectType) => true;
}
