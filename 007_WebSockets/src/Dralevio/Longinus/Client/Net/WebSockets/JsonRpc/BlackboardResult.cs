/*
 * Carries the server's answer to a shared key-value request: a version number and a list of
 * entries, each with a key, a type name, an untyped value and an expiry time read as ISO 8601
 * text. BlackboardValueResult allows null key, type and value, while BlackboardValue declares them
 * non-nullable. Both are structs, so items taken from a list are copies.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class BlackboardResult : ClientCommandResult
  {
    public BlackboardResult() { }

    [JsonProperty( PropertyName = "stcVersion" )]
    public long StcVersion { get; set; }

    [JsonProperty( PropertyName = "values" )]
    public required List< BlackboardValueResult > Values { get; set; }
  }

  [JsonObject]
  internal struct BlackboardValueResult
  {
    [JsonProperty( PropertyName = "expirationTime" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset ExpirationTime { get; set; }

    [JsonProperty( PropertyName = "key" )]
    public string? Key { get; set; }

    [JsonProperty( PropertyName = "type" )]
    public string? Type { get; set; }

    /// <summary>
    /// Newtonsoft fills an object-typed property with a primitive for JSON scalars and with a
    /// JToken for objects or arrays.
    /// </summary>
    [JsonProperty( PropertyName = "value" )]
    public object? Value { get; set; }
  }

  [JsonObject]
  internal struct BlackboardValue
  {
    [JsonProperty( PropertyName = "expirationTime" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset ExpirationTime { get; set; }

    [JsonProperty( PropertyName = "key" )]
    public string Key { get; set; }

    [JsonProperty( PropertyName = "type" )]
    public string Type { get; set; }

    [JsonProperty( PropertyName = "value" )]
    public object Value { get; set; }
  }
}
