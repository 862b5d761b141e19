using System.Threading;
using JsonRPC.Delegates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    /// <summary>
    /// Sends a call of a client's handler (event or callback) over its <see cref="ClientConnection"/>:
    /// <c>{"params":[handlerId, [args…]]}</c>, with <c>"eventId"</c> when a response is awaited.
    /// </summary>
    public abstract class ClientConnectionEventCaller
    {
        protected readonly ClientConnection connection;
        protected readonly int handlerId;
        protected readonly JsonSerializer serializer;

        protected ClientConnectionEventCaller(ClientConnection connection, int handlerId, JsonSerializer serializer)
        {
            this.connection = connection;
            this.handlerId = handlerId;
            this.serializer = serializer;
        }

        public event CanCallEventEventHandler OnCanCallEvent;

        protected abstract JArray ConvertParameters(object[] parameters);

        protected abstract WaitHandle GetWaitForEventResponseWaitHandle(int eventId);

        protected abstract int? GetNewEventId();

        public void Call() => Send();

        public void Call<T1>(T1 a1) => Send(a1);

        public void Call<T1, T2>(T1 a1, T2 a2) => Send(a1, a2);

        public void Call<T1, T2, T3>(T1 a1, T2 a2, T3 a3) => Send(a1, a2, a3);

        public void Call<T1, T2, T3, T4>(T1 a1, T2 a2, T3 a3, T4 a4) => Send(a1, a2, a3, a4);

        public void Call<T1, T2, T3, T4, T5>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5) => Send(a1, a2, a3, a4, a5);

        public void Call<T1, T2, T3, T4, T5, T6>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6) => Send(a1, a2, a3, a4, a5, a6);

        private void Send(params object[] parameters)
        {
            var canCallEvent = true;
            OnCanCallEvent?.Invoke(this, ref canCallEvent);
            if (!canCallEvent || connection == null || connection.IsDisconnected)
                return;

            var message = new JObject();
            message["params"] = new JArray(handlerId, ConvertParameters(parameters));

            WaitHandle waitHandle = null;
            var eventId = GetNewEventId();
            if (eventId.HasValue)
            {
                message["eventId"] = eventId.Value;
                waitHandle = GetWaitForEventResponseWaitHandle(eventId.Value);
            }

            connection.Send(message.ToString(Formatting.None));
            waitHandle?.WaitOne();
        }
    }
}
