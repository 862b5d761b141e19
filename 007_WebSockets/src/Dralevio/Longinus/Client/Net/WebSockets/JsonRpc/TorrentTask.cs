/*
 * Carries one torrent job between the client and the JSON-RPC peer. The attributes fix its
 * camelCase JSON names.
 */
using Newtonsoft.Json;


namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  public class TorrentTask
  {
    public TorrentTask()
    {

    }


    [JsonProperty(PropertyName = "downloadDir")]
    public string? DownloadDir { get; set; }



    [JsonProperty(PropertyName = "isRunning")]
    public bool IsRunning { get; set; }



    [JsonProperty(PropertyName = "overwrite")]
    public bool Overwrite { get; set; }



    [JsonProperty(PropertyName = "sync")]
    public bool Sync { get; set; }



    /// <summary>
    /// Newtonsoft.Json writes a byte array as a base64 string and reads it back from one.
    /// </summary>
    [JsonProperty(PropertyName = "torrentBytes")]
    public byte[]? TorrentBytes { get; set; }



    [JsonProperty(PropertyName = "infoHash64")]
    public string? InfoHash64 { get; set; }
  }
}
