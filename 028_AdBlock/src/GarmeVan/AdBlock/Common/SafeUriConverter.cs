/*
 * Json.NET converter for fields of exactly type Uri. It reads string tokens as absolute URIs and
 * writes a Uri back as the text it was created from. Unparsable text reads as null instead of
 * failing the whole object.
 */
using Newtonsoft.Json;
using System;

namespace GarmeVan.AdBlock.Common
{
    public class SafeUriConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(Uri));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                Uri uri;
                // Relative or malformed strings give null here rather than an exception.
                if (Uri.TryCreate((string)reader.Value, UriKind.Absolute, out uri))
                    return uri;
                return null;
            }

            if (reader.TokenType == JsonToken.Null)
                return null;

            // Any token other than a string or null is rejected, with the message taken from the
            // string resources.
            throw new InvalidOperationException(StringResources.GetString(-874238249));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            if (value is Uri)
            {
                // OriginalString writes the text as it was given, not the normalized AbsoluteUri.
                writer.WriteValue(((Uri)value).OriginalString);
                return;
            }

            throw new InvalidOperationException(StringResources.GetString(-874238249));
        }
    }
}
