/*
 * Describes one application for JSON-RPC: its name, configured features, whether it should run and
 * its executable's file details. Name and FileInfo are required, so object initializers must set
 * them.
 */
using Newtonsoft.Json;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class AppInfo
  {
    public AppInfo() { }

    [JsonProperty( PropertyName = "configuredFeatures" )]
    public ClientProductFeatures ConfiguredFeatures { get; internal set; }

    [JsonProperty( PropertyName = "name" )]
    public required string Name { get; internal set; }

    [JsonProperty( PropertyName = "shouldRun" )]
    public bool ShouldRun { get; internal set; }

    [JsonProperty( PropertyName = "fileInfo" )]
    public required FileInfo FileInfo { get; internal set; }
  }
}
