/*
 * Result of a download command; Newtonsoft reads the bytes from Base64 text and leaves them null
 * when absent.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class DownloadResult : ClientCommandResult
  {
    public DownloadResult() { }

    [JsonProperty( PropertyName = "bytes" )]
    public byte[]? Bytes { get; set; }
  }
}
