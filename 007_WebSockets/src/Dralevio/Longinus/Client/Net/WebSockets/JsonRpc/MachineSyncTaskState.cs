/*
 * State of a machine sync task as read from the server: creation and step-change times as ISO 8601
 * text, combined progress, last error and its text, stage and a torrent info hash. All setters are
 * private, so only deserialization fills the values; Newtonsoft uses those setters because of the
 * JsonProperty attributes.
 */
using System;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class MachineSyncTaskState
  {
    public MachineSyncTaskState() { }

    [JsonProperty( PropertyName = "creationTime" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset CreationTime { get; private set; }

    [JsonProperty( PropertyName = "combinedProgress" )]
    public ushort CombinedProgress { get; private set; }

    [JsonProperty( PropertyName = "lastError" )]
    public string LastError { get; private set; }

    [JsonProperty( PropertyName = "lastErrorText" )]
    public string LastErrorText { get; private set; }

    /// <summary>
    /// Matches only the exact JSON key given here, so the sender must use that same key.
    /// </summary>
    [JsonProperty( PropertyName = "tastStepChangeTime" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset LastStepChangeTime { get; private set; }

    [JsonProperty( PropertyName = "stage" )]
    public string Stage { get; private set; }

    [JsonProperty( PropertyName = "torrentInfoHash64" )]
    public string TorrentInfoHash64 { get; private set; }

    internal static MachineSyncTaskState FromMachineSyncTaskState( Dralevio.Longinus.Common.SyncFolder.k_MachineSyncTaskState input )
    {
      return new MachineSyncTaskState
      {
        CreationTime = new DateTimeOffset( input.CreationTimeUtc, TimeSpan.Zero ),
        CombinedProgress = input.CombinedProgress,
        LastError = input.LastError.ToString(),
        LastErrorText = input.LastErrorText,
        LastStepChangeTime = new DateTimeOffset( input.LastStepChangeTimeUtc, TimeSpan.Zero ),
        Stage = input.Stage.ToString(),
        TorrentInfoHash64 = input.TorrentInfoHash64
      };
    }
  }
}
