using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Messages.Client {
    // Note: property order matters, ClientMessage.Parse picks the message class from the first property name
    public class MethodCallResponse : ClientMessage {
        public string Id;

        public JToken Result;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Error Error;

        public static MethodCallResponse Create(string id, object resultOrError) {
            var response = new MethodCallResponse { Id = id };

            if (resultOrError is Error error) {
                response.Error = error;
            } else if (resultOrError is JToken token) {
                response.Result = token;
            } else if (resultOrError != null) {
                response.Result = JToken.FromObject(resultOrError, JsonSerializerHelper.DefaultSerializer);
            }

            return response;
        }
    }
}
