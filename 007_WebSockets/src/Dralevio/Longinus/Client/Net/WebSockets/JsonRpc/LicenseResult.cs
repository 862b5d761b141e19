/*
 * Result of a licence request; the data arrives as Base64 text and may be null.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal sealed class LicenseResult : ClientCommandResult
  {
    public LicenseResult() { }

    [JsonProperty( PropertyName = "data" )]
    public byte[]? Data { get; set; }
  }
}
