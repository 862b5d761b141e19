/*
 * Base for messages sent to the server, mirroring the client side. Parse picks the concrete type
 * from the first known property name in the JSON, then deserializes the full text as that type.
 * ToString serializes with the runtime type so subclass fields appear. The optional stack trace
 * can travel with any message and is omitted when null.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace JsonRPC.Messages.Server {
    // Note: This is the parent class for all messages sent to the server
    public abstract class ServerMessage {
        /// <summary>
        /// The stacktrace of the remote client thread. Used for debugging.
        /// </summary>
        [JsonProperty("stackTrace", NullValueHandling = NullValueHandling.Ignore)]
        public string StackTrace;

        public static ServerMessage Parse(string json) {
            var serverMessageType = GetServerMessageType(json);

            // The text is read twice: once to find the type and once here for the values.
            using (var reader = new StringReader(json)) {
                return (ServerMessage)JsonSerializerHelper.DefaultSerializer.Deserialize(reader, serverMessageType);
            }
        }

        private static Type GetServerMessageType(string json) {
            Type serverMessageType = null;
            using (var jsonReader = new JsonTextReader(new StringReader(json))) {
                // Names are matched at any depth and the first known one decides; text with
                // neither "eventId" nor "method" leaves the returned type null.
                while (jsonReader.Read() && serverMessageType == null) {
                    if (jsonReader.Value != null && jsonReader.TokenType == JsonToken.PropertyName) {
                        switch (jsonReader.Value.ToString()) {
                            case "eventId":
                                serverMessageType = typeof(EventResponse);
                                break;
                            case "method":
                                serverMessageType = typeof(MethodCallRequest);
                                break;
                        }
                    }
                }
            }

            return serverMessageType;
        }
        public override string ToString() {
            using (var writer = new StringWriter()) {
                JsonSerializerHelper.DefaultSerializer.Serialize(writer, this, GetType());
                return writer.ToString();
            }
        }
    }
}
