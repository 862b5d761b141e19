/*
 * Proxy identity: the server address and the instance id it targets.
 */
namespace JsonRPC.Proxies
{
    public interface IRPCProxy
    {
        string ServerAddress { get; }
        string InstanceId { get; }
    }
}
