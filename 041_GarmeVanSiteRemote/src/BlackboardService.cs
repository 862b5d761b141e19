/*
 * Reads, writes and deletes entries of a remote key/value blackboard through JSON HTTP calls made
 * relative to the inherited base host URL. Each public method escapes the key or pattern into one
 * path segment, then runs the request through the inherited Execute wrapper. Values typed as
 * object come back as JsonElement, so GetAll and TryGet convert them with FromJsonElement into
 * plain .NET values. Set stores every value with the largest possible expiration time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using GarmeVan.Remote.Client.Grpc.Blackboard;

namespace GarmeVan.SiteRemote;

public sealed class BlackboardService : HttpServiceClientBase, IBlackboardService
{
    public BlackboardService(IRemoteClientPortResolver resolver) : base(resolver)
    {
    }

    /// <summary>
    /// Escaping keeps characters such as slashes inside one segment of the filter route; each
    /// returned pair is unwrapped to its inner Value before conversion.
    /// </summary>
    public BlackboardEntry[] GetAll(string keySearchPattern)
    {
        var methodUrl = new Uri( BaseHostUrl, "Blackboard/Keys/Filters/" + Uri.EscapeDataString( keySearchPattern ) );

        var result = Execute( async () => await HttpClient.GetFromJsonAsync<BlackboardKeyValuePair[]>( methodUrl,
            JsonSerializerOptions ) );

        return result.Select( x => ToBlackboardEntry( x ) )
            .ToArray();
    }

    public void Remove(string key)
    {
        var methodUrl = new Uri( BaseHostUrl, "Blackboard/Keys/" + Uri.EscapeDataString(key) );

        Execute( async () => await HttpClient.DeleteFromJsonAsync<RemoveItemResponse>( methodUrl ) );
    }

    public void Set(string key, object value)
    {
        var methodUrl = new Uri( BaseHostUrl, "Blackboard/Keys/" + Uri.EscapeDataString(key) );

        var expirable = new BlackboardValue()
        {
            Value = value,
            ExpirationTime = DateTimeOffset.MaxValue
        };
        
        Execute( async () => await HttpClient.PutAsJsonAsync( methodUrl, expirable, this.JsonSerializerOptions ) );
    }

    public bool TryGet(string key, out BlackboardEntry result)
    {
        result = null;

        // Any exception, from building the URL, the request, or a missing body whose Value cannot
        // be read, is caught and reported as false with result left null.
        try
        {
            var methodUrl = new Uri( BaseHostUrl, "Blackboard/Keys/" + Uri.EscapeDataString(key) );

            var blackboardValue = Execute( async () => await HttpClient.GetFromJsonAsync<BlackboardValue>( methodUrl ) );

            result = new BlackboardEntry
            {
                Key = key,
                Value = FromJsonElement( blackboardValue.Value )
            };

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static BlackboardEntry ToBlackboardEntry(BlackboardKeyValuePair x)
    {
        return new BlackboardEntry
        {
            Key = x.Key,
            Value = FromJsonElement( x.Value.Value )
        };
    }

    private static object FromJsonElement(object? value)
    {
        if (value == null)
            return null;

        // Values that were not deserialized as JsonElement are returned unchanged.
        if( !(value is JsonElement element) )
            return value;

        switch ( element.ValueKind )
        {
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Null:
                return null;
            // Integers are tried first: 12 becomes a long 12, while 1.5 fails TryGetInt64 and
            // becomes a double 1.5.
            case JsonValueKind.Number:
                if( element.TryGetInt64( out var intVal ) )
                    return intVal;
                
                if( element.TryGetDouble( out var doubleVal ) )
                    return doubleVal;
                
                if( element.TryGetDecimal( out var decimalVal ) )
                    return decimalVal;

                return element;
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            // Each item is converted recursively, so nested arrays become nested lists.
            case JsonValueKind.Array:
                var list = new List<object>();

                foreach( var item in element.EnumerateArray() )
                    list.Add( FromJsonElement( item ) );

                return list;
        }

        // JSON objects and any other unhandled kind stay as the raw JsonElement.
        return element;
    }

    [DebuggerDisplay("{Key}: {Value}")]
    public class BlackboardKeyValuePair
    {
        public string Key { get; set; }

        public BlackboardValue Value { get; set; }
    }

    [DebuggerDisplay("'{Value}' - expired at {ExpirationTime}")]
    public class BlackboardValue
    {
        public object Value { get;set; }

        public DateTimeOffset ExpirationTime { get; set; }
    }
}
