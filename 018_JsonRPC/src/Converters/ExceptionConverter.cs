/*
 * Json.NET converter that sends any Exception-derived type as an Error payload instead of the
 * exception's own shape. Writing wraps the exception in an Error with code InternalError and
 * serializes that Error. Reading deserializes an Error and turns it back into an exception through
 * ToException.
 */
using JsonRPC.Messages.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace JsonRPC.Converters
{
    public class ExceptionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Exception).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var error = serializer.Deserialize<Error>(reader);
            // A JSON null deserializes to a null Error, which yields null here.
            return error?.ToException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var exception = (Exception)value;
            if (exception == null)
            {
                writer.WriteNull();
            }
            else
            {
                var error = new Error(Error.ErrorCode.InternalError, exception);
                serializer.Serialize(writer, error);
            }
        }
    }
}
