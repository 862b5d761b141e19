// Stand-in for the package Protobuf.System.Text.Json (not served by NuGet): AddProtobufSupport, the one
// member this product calls. Protocol Buffers messages are read and written by Google.Protobuf's
// JsonFormatter and JsonParser (camelCase field names, repeated and map fields, well-known types such
// as Timestamp, Value and the wrappers); every other type stays with System.Text.Json.
using System.Text.Json.Serialization;
using Google.Protobuf;

namespace System.Text.Json
{
    public static class JsonSerializerOptionsExtensions
    {
        public static JsonSerializerOptions AddProtobufSupport(this JsonSerializerOptions options)
        {
            options.Converters.Add(new ProtobufJsonConverterFactory());
            return options;
        }

        private sealed class ProtobufJsonConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type typeToConvert) => typeof(IMessage).IsAssignableFrom(typeToConvert);

            public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
                => (JsonConverter)Activator.CreateInstance(typeof(ProtobufJsonConverter<>).MakeGenericType(typeToConvert));
        }

        private sealed class ProtobufJsonConverter<T> : JsonConverter<T> where T : IMessage
        {
            private static readonly JsonFormatter Formatter = new JsonFormatter(JsonFormatter.Settings.Default.WithFormatDefaultValues(true));
            private static readonly JsonParser Parser = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using (var document = JsonDocument.ParseValue(ref reader))
                {
                    var descriptor = ((IMessage)Activator.CreateInstance(typeToConvert)).Descriptor;
                    return (T)Parser.Parse(document.RootElement.GetRawText(), descriptor);
                }
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
                => writer.WriteRawValue(Formatter.Format(value));
        }
    }
}
