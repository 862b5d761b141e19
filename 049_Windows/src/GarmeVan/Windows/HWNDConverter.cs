/*
 * Serializes HWND values as their raw pointer value in a JSON integer, and reads such an integer
 * back into an HWND.
 */
using Newtonsoft.Json;
using Vanara.PInvoke;
using System;

namespace GarmeVan.Windows
{
    public class HWNDConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(HWND) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Json.NET boxes integer tokens as Int64, so this unbox matches the integer that
            // WriteJson writes.
            return new HWND(new IntPtr((long)reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var handle = ((HWND)value).DangerousGetHandle();
            writer.WriteToken(JsonToken.Integer, handle.ToInt64());
        }
    }
}
