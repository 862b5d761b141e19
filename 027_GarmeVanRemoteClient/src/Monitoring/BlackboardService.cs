/*
 * Exposes a keyed store of expirable values over gRPC, backed by IBlackboardManager through its
 * extension helpers. Incoming protobuf Values become .NET objects through FromProtobufToDotNet,
 * and stored objects go back out through FromNetToProtobufValue. Lists and structs become JsonNode
 * on the way in, so Add and Set accept only scalars or null. Get turns a missing key into a
 * NotFound RpcException. GetAll and RemoveAll work on a key search pattern.
 */
using System.Text.Json.Nodes;

using Google.Protobuf.WellKnownTypes;

using Grpc.Core;

using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Framework.Serialization;

using static Dralevio.Collections.SpecializedT.IBlackboardManagerExt;

namespace GarmeVan.Remote.Client.Monitoring;

public sealed class BlackboardService : Grpc.Blackboard.Blackboard.BlackboardBase
{
    private readonly IBlackboardManager _blackboardManager;

    public BlackboardService(IBlackboardManager blackboardManager)
    {
        _blackboardManager = blackboardManager;
    }

    #region Blackboard.BlackboardBase

    public override Task<Grpc.Blackboard.AddItemResponse> Add
        (Grpc.Blackboard.AddItemRequest request, ServerCallContext context)
    {
        r_Expirable blackboardExpirable = ToBlackboardExpirable(request.Item);
        // Lists and structs convert to JsonArray or JsonObject, so this rejects them. A null
        // value, bool, number or string passes.
        if (blackboardExpirable.Value is JsonNode)
        {
            throw new InvalidCastException("Objects are not supported");
        }

        AddItem(_blackboardManager, request.Key, blackboardExpirable);
        return Task.FromResult(new Grpc.Blackboard.AddItemResponse());
    }

    public override Task<Grpc.Blackboard.GetItemResponse> Get
        (Grpc.Blackboard.GetItemRequest request, ServerCallContext context)
    {
        try
        {
            // A missing key surfaces as KeyNotFoundException, which the catch below turns into a
            // gRPC error.
            r_Expirable item = GetItem(_blackboardManager, request.Key);
            return Task.FromResult(new Grpc.Blackboard.GetItemResponse
            {
                Item = FromBlackboardExpirable(item)
            });
        }
        catch (KeyNotFoundException)
        {
            // The requested key is attached as a metadata entry named "Key" on the NotFound error.
            var metadata = new Metadata { { nameof(request.Key), request.Key } };
            throw new RpcException(new Status
                (StatusCode.NotFound, "Permission denied"), metadata);
        }
    }

    public override Task<Grpc.Blackboard.GetAllItemsResponse> GetAll
        (Grpc.Blackboard.GetAllItemsRequest request, ServerCallContext context)
    {
        // Select is lazy, so each value is converted only when AddRange enumerates it, and a
        // conversion failure is thrown there.
        IEnumerable<Grpc.Blackboard.ExpirableNKey>
            expirableItems = FindAllItems(_blackboardManager, request.KeySearchPattern)
                .Select(it => new Grpc.Blackboard.ExpirableNKey
                {
                    Item = FromBlackboardExpirable(it.Value),
                    Key = it.Key
                });
        var result = new Grpc.Blackboard.GetAllItemsResponse();
        result.Items.AddRange(expirableItems);
        return Task.FromResult(result);
    }

    public override Task<Grpc.Blackboard.RemoveItemResponse> Remove
        (Grpc.Blackboard.RemoveItemRequest request, ServerCallContext context)
    {
        // Removed carries the manager's result, so a key that was not present gives false rather
        // than an error.
        bool result = RemoveItem(_blackboardManager, request.Key);
        return Task.FromResult(new Grpc.Blackboard.RemoveItemResponse
        {
            Removed = result
        });
    }

    public override Task<Grpc.Blackboard.RemoveAllItemsResponse> RemoveAll
        (Grpc.Blackboard.RemoveAllItemsRequest request, ServerCallContext context)
    {
        int removedCount = RemoveAllItems(_blackboardManager, request.KeySearchPattern);
        return Task.FromResult(new Grpc.Blackboard.RemoveAllItemsResponse
        {
            RemovedCount = removedCount
        });
    }

    public override Task<Grpc.Blackboard.SetItemResponse> Set
        (Grpc.Blackboard.SetItemRequest request, ServerCallContext context)
    {
        r_Expirable blackboardExpirable = ToBlackboardExpirable(request.Item);
        if (blackboardExpirable.Value is JsonNode)
        {
            throw new InvalidCastException("Objects are not supported");
        }

        SetItem(_blackboardManager, request.Key, blackboardExpirable);

        return Task.FromResult(new Grpc.Blackboard.SetItemResponse());
    }

    #endregion

    #region Private methods

    private static r_Expirable ToBlackboardExpirable
        (Grpc.Blackboard.Expirable item)
    {
        // ToDateTime yields a UTC DateTime, which FromBlackboardExpirable needs later when it
        // builds a Timestamp again.
        return new r_Expirable
        (
            item.Value == null ? null : FromProtobufToDotNet(item.Value),
            item.ExpirationTime.ToDateTime()
        );
    }

    /// <summary>
    /// A null Value or one with no kind set throws. A number with a whole value becomes an int and
    /// any other number stays a double, so 3.0 gives 3 and 3.5 gives 3.5.
    /// </summary>
    public static JsonNode FromProtobufToJson(Value value)
        => value?.KindCase switch
        {
            Value.KindOneofCase.BoolValue => JsonValue.Create(value.BoolValue),
            Value.KindOneofCase.ListValue => FromListValueToJsonNode(value.ListValue),
            Value.KindOneofCase.NullValue => JsonValue.Create((object?)null),
            Value.KindOneofCase.NumberValue => (int)value.NumberValue == value.NumberValue
                ? JsonValue.Create((int)value.NumberValue)
                : JsonValue.Create(value.NumberValue),
            Value.KindOneofCase.StringValue => JsonValue.Create(value.StringValue),
            Value.KindOneofCase.StructValue => FromStructValueToJsonNode(value.StructValue),
            _ => throw new InvalidCastException("Cannot be casted to the json")
        };

    /// <summary>
    /// Matches FromProtobufToJson but returns plain .NET scalars. Lists and structs still come back
    /// as JsonNode trees, and NullValue becomes null.
    /// </summary>
    private static object FromProtobufToDotNet(Value value)
        => value?.KindCase switch
        {
            Value.KindOneofCase.BoolValue => value.BoolValue,
            Value.KindOneofCase.ListValue => FromListValueToJsonNode(value.ListValue),
            Value.KindOneofCase.NullValue => null!,
            Value.KindOneofCase.NumberValue => (int)value.NumberValue == value.NumberValue
                ? (object)(int)value.NumberValue
                : value.NumberValue,
            Value.KindOneofCase.StringValue => value.StringValue,
            Value.KindOneofCase.StructValue => FromStructValueToJsonNode(value.StructValue),
            _ => throw new InvalidCastException("Cannot be casted")
        };

    private static JsonNode FromListValueToJsonNode(ListValue listValue)
    {
        var result = new JsonArray();
        // Each element is converted through FromProtobufToJson, so nested lists and structs are
        // handled recursively.
        foreach (Value? it in listValue.Values)
        {
            result.Add(FromProtobufToJson(it));
        }
        return result;
    }

    private static JsonNode FromStructValueToJsonNode(Struct source)
    {
        var result = new JsonObject();
        foreach ((string? key, Value? val) in source.Fields)
        {
            result.Add(key, FromProtobufToJson(val));
        }
        return result;
    }

    /// <summary>
    /// Timestamp.FromDateTime throws unless the DateTime kind is UTC, so stored expiration times
    /// must be UTC.
    /// </summary>
    private static Grpc.Blackboard.Expirable FromBlackboardExpirable
        (r_Expirable item)
    {
        Value value = FromNetToProtobufValue(item.Value);

        return new Grpc.Blackboard.Expirable
        {
            ExpirationTime = Timestamp.FromDateTime(item.ExpirationTime),
            Value = value
        };
    }

    public static Value FromNetToProtobufValue(object itemValue)
    {
        // Order matters: string is tested before IEnumerable, otherwise a string would become a
        // list of characters. Every numeric type widens to a protobuf double, so long or ulong
        // values above 2^53 lose precision. A char becomes a one-character string.
        return itemValue switch
        {
            string stringValue => Value.ForString(stringValue),
            sbyte sbyteValue => Value.ForNumber(sbyteValue),
            byte byteValue => Value.ForNumber(byteValue),
            short shortValue => Value.ForNumber(shortValue),
            ushort ushortValue => Value.ForNumber(ushortValue),
            int intValue => Value.ForNumber(intValue),
            uint uintValue => Value.ForNumber(uintValue),
            long longValue => Value.ForNumber(longValue),
            ulong ulongValue => Value.ForNumber(ulongValue),
            char charValue => Value.ForString(charValue.ToString()),
            float floatValue => Value.ForNumber(floatValue),
            double doubleValue => Value.ForNumber(doubleValue),
            bool boolValue => Value.ForBool(boolValue),
            System.Collections.IEnumerable enumerable => CollectionToValueList(enumerable),
            null => Value.ForNull(),
            _ => ObjectToValue(itemValue)
        };

        // Any other collection, dictionaries included, becomes a list, and each element is
        // converted recursively.
        Value CollectionToValueList(System.Collections.IEnumerable source)
        {
            var tmpResult = new List<Value>();
            foreach (object? it in source)
            {
                tmpResult.Add(FromNetToProtobufValue(it));
            }
            return Value.ForList(tmpResult.ToArray());
        }

        Value ObjectToValue(object source)
        {
            // The object is serialized with ToJson. Output starting with '{' is parsed into a
            // Struct, so {"A":1} gives a struct with field A set to 1. Any other output is stored
            // as its raw JSON text in a string.
            string json = source.ToJson();
            return json.StartsWith('{')
                ? Value.ForStruct(Struct.Parser.ParseJson(json))
                : Value.ForString(json);
        }
    }

    #endregion
}
