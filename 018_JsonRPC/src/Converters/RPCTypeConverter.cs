/*
 * Json.NET converter that sends RPC element objects by reference rather than by value. Writing
 * records the object's use for the current ClientConnection and emits a small object holding its
 * instance id and registered type name. Reading extracts the id, either from a bare value or from
 * that object, and asks the IMessageHandler for the registered instance. A type qualifies only
 * when RPCTypeInfoDatabase describes it as an element.
 */
using JsonRPC.Reflection;
using Newtonsoft.Json;
using System;

namespace JsonRPC.Converters
{
    public class RPCTypeConverter : JsonConverter
    {
        private readonly IMessageHandler messageHandler;

        public RPCTypeConverter(IMessageHandler messageHandler)
        {
            this.messageHandler = messageHandler;
        }

        public override bool CanConvert(Type objectType)
        {
            // Types with no entry in the database yield null here and are not handled by this
            // converter.
            return RPCTypeInfoDatabase.Get(objectType)?.IsElement ?? false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A token that is not an object is taken as the id itself, so a JSON string "a1" or
            // the number 7 becomes the id "a1" or "7".
            object idValue = reader.Value;

            if (reader.TokenType == JsonToken.StartObject)
            {
                idValue = null;

                // Leaves the reader on EndObject, where Json.NET expects a converter to finish.
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    if (reader.TokenType == JsonToken.PropertyName &&
                        reader.Value.ToString() == WellKnownConstants.UniqueIdentifierFieldName)
                    {
                        // advance the reader by one
                        reader.Read();
                        idValue = reader.Value;
                    }
                    else if (reader.TokenType == JsonToken.PropertyName)
                    {
                        // Moves onto the value, then Skip steps over it whole, including nested
                        // objects or arrays, so unrelated properties are ignored.
                        reader.Read();
                        reader.Skip();
                    }
                }
            }

            if (idValue == null)
            {
                return null;
            }

            var instance = idValue.ToString();

            return messageHandler.FindRegisteredInstance(instance);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var typeInfo = RPCTypeInfoDatabase.Get(value.GetType());
            RegisterRPCElementUsage(value);

            writer.WriteStartObject();
            writer.WritePropertyName(WellKnownConstants.UniqueIdentifierFieldName);
            writer.WriteValue(typeInfo.GetInstanceId(value));
            writer.WritePropertyName(WellKnownConstants.RPCTypeFieldName);
            writer.WriteValue(typeInfo.TypeName);
            writer.WriteEndObject();
        }

        private void RegisterRPCElementUsage(object value)
        {
            messageHandler.MarkRpcInstanceUsage(value, ClientConnection.Current);
        }

        private static string GetAssemblyQualifiedNameWithoutVersion(Type type)
        {
            var name = type.AssemblyQualifiedName;
            var versionIndex = name.IndexOf(", Version=", StringComparison.Ordinal);

            if (versionIndex >= 0)
                name = name.Substring(0, versionIndex);

            return name;
        }
    }
}
