/*
 * Client configuration from the server; SupportedJobs stays null when the JSON omits it.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  public struct Config
  {

    [JsonProperty( PropertyName = "supportedJobs" )]
    public string[]? SupportedJobs { get; set; }

  }
}
