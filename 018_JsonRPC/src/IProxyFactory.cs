/*
 * Creates client-side proxies bound to a MessageClient and an instance id, either generically or
 * from a Type.
 */
namespace JsonRPC
{
    public interface IProxyFactory
    {
        T CreateProxy<T>(MessageClient client, string instanceId) where T: class;

        object CreateProxy(System.Type T, MessageClient client, string instanceId);
    }
}
