/*
 * Server answer to a log upload. It adds to the inherited Count a delay in minutes before the next
 * packet, packet and storage limits, and the levels and facilities to ignore. Missing fields leave
 * the numbers at zero and the lists null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class LogMessageCommandResult : CountClientCommandResult
  {
    public LogMessageCommandResult() { }

    [JsonProperty( PropertyName = "nextPacketDelayInMinutes" )]
    public int NextPacketDelayInMinutes { get; set; }

    [JsonProperty( PropertyName = "maxMessagesInPacket" )]
    public int MaxMessagesInPacket { get; set; }

    [JsonProperty( PropertyName = "maxStoredMessages" )]
    public int MaxStoredMessages { get; set; }

    [JsonProperty( PropertyName = "ignoredLevels" )]
    public IEnumerable<e_LogLevel> IgnoredLevels { get; set; }

    [JsonProperty( PropertyName = "ignoredFacilities" )]
    public IEnumerable<string> IgnoredFacilities { get; set; }
  }

}
