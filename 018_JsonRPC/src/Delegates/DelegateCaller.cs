using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Delegates
{
    /// <summary>
    /// Calls a client's delegate argument or Task result handler through its callback id.
    /// </summary>
    public class DelegateCaller : ClientConnectionEventCaller
    {
        public DelegateCaller(ClientConnection connection, int handlerId, JsonSerializer serializer)
            : base(connection, handlerId, serializer)
        {
        }

        protected override JArray ConvertParameters(object[] parameters)
        {
            var result = new JArray();

            foreach (var parameter in parameters)
                result.Add(ObjectToJson.From(parameter, serializer, false));

            return result;
        }

        protected override WaitHandle GetWaitForEventResponseWaitHandle(int eventId) => null;

        protected override int? GetNewEventId() => null;
    }
}
