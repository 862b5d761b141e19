/*
 * Names a component by key, with optional file details and a ResolveByProgId flag that only this
 * assembly can set.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class ComponentInfo
  {
    public ComponentInfo() { }

    [JsonProperty( PropertyName = "key" )]
    public required string Key { get; set; }

    [JsonProperty( PropertyName = "file" )]
    public SerializableFileInfo? File { get; set; }

    [JsonProperty( PropertyName = "resolveByProgId" )]
    public bool ResolveByProgId { get; internal set; }

  }
}
