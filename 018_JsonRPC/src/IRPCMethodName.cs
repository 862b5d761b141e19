/*
 * Parsed view of an RPC method name: raw text, optional instance id, member name, call metadata
 * and RPCMethodType kind.
 */
using JsonRPC.Messages.Client;

namespace JsonRPC
{
    public interface IRPCMethodName
    {
        bool HasInstanceId { get; }
        string Raw { get; }
        string RawWithoutTypeSpecific { get; }
        string InstanceId { get; }
        string MemberName { get; }
        RPCMethodCallMetaData MetaData { get; }
        RPCMethodType Type { get; }
    }
}
