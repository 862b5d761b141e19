/*
 * Maps a JSON-RPC command result's fields onto a result object: an interval in seconds and an
 * optional timestamp.
 */
using System;
using Newtonsoft.Json;

using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

[JsonObject]
internal sealed class TimeSyncResult : ClientCommandResult {

	[JsonProperty(PropertyName = "intervalInSeconds")]
	public int IntervalInSeconds { get; set; }

	/// <summary>
	/// Read as an ISO 8601 date string; it stays null when the field is missing or null.
	/// </summary>
	[JsonProperty(PropertyName = "currentTimeUtc")]
	[JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
	public DateTimeOffset? CurrentTimeUtc { get; set; }

}
