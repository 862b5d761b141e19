/*
 * Turns raw JSON into the concrete message type a client sent, and writes messages back out as
 * JSON. Parse first scans the text token by token until it meets a property name it knows, and
 * that name picks the subclass. It then deserializes the whole text again as that subclass with
 * the shared serializer. ToString uses the same serializer with the runtime type, so subclass
 * fields are written.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace JsonRPC.Messages.Client {
    public abstract class ClientMessage {
        public static ClientMessage Parse(string json) {
            Type clientMessageType = null;
            using (var jsonReader = new JsonTextReader(new StringReader(json))) {
                // Property names at any depth count, and the first known one wins: for
                // {"result":{"eventId":1}} the reader meets "result" first, so the message becomes
                // a MethodCallResponse.
                while (jsonReader.Read() && clientMessageType == null) {
                    if (jsonReader.Value != null && jsonReader.TokenType == JsonToken.PropertyName) {
                        switch (jsonReader.Value.ToString()) {
                            case "eventId":
                                clientMessageType = typeof(EventCallRequest);
                                break;
                            case "params":
                                clientMessageType = typeof(EventCallRequest);
                                break;
                            case "id":
                                clientMessageType = typeof(MethodCallResponse);
                                break;
                            case "error":
                                clientMessageType = typeof(MethodCallResponse);
                                break;
                            case "result":
                                clientMessageType = typeof(MethodCallResponse);
                                break;
                        }
                    }
                }
            }

            using (var reader = new StringReader(json)) {
                return (ClientMessage)JsonSerializerHelper.DefaultSerializer.Deserialize(reader, clientMessageType);
            }
        }
        public override string ToString() {
            using (var writer = new StringWriter()) {
                JsonSerializerHelper.DefaultSerializer.Serialize(writer, this, GetType());
                return writer.ToString();
            }
        }
    }
}
