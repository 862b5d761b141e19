/*
 * Delegate signatures for MessageClient disconnect and overdue-request notifications; the latter
 * also receives the request as a JObject.
 */
namespace JsonRPC
{
    public delegate void MessageClientDisconnectedEventHandler(MessageClient client);
    public delegate void MessageClientWaitedTooLongForResponseEventHandler(MessageClient client, Newtonsoft.Json.Linq.JObject request);
}
