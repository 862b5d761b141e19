/*
 * Lets a request be answered with any value by first serializing it to a JToken with the JSON-RPC
 * default serializer.
 */
namespace GarmeVan.Modules.MessageHubs
{
  using Newtonsoft.Json.Linq;

  using GarmeVan.Modules.Contracts.MessageHubs;

  public static class IMessageHubRequestExtensions
  {
    public static void Reply<T>(this IMessageHubRequest that, T response)
    {
      that.Reply(JToken.FromObject(response, JsonRPC.JsonSerializerHelper.DefaultSerializer));
    }
  }
}
