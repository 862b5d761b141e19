/*
 * Keeps at most one live proxy per instance id. Proxies are held weakly so unused ones can be
 * collected, and the server is told when a reference-counted proxy goes away.
 */
namespace JsonRPC.Proxies {
    class ProxyCache {
        private WeakValueDictionary<string, object> cache = new WeakValueDictionary<string, object>();

        public void Clear() {
            cache.Clear();
        }

        public T Get<T>(MessageClient client, string instanceId) where T : class {
            // A null id means a singleton-like type, so the type's prefix becomes the key while
            // the factory still receives the null id.
            var internalInstanceId = instanceId ?? ProxyMethodMemberInfoStorage.GetStorageForType(typeof(T)).RPCTypeInfo.InstanceIdPrefix;
            var isRefCounted = typeof(IRPCRefCountedInstance).IsAssignableFrom(typeof(T));
            var proxy = cache.GetOrCreate(internalInstanceId,
                internalId => Proxy.Create<T>(client, instanceId),
                internalId => {
                    if (isRefCounted == false) {
                        return;
                    }

                    // Notification is skipped for a stopped client, and any failure is discarded
                    // so it cannot escape the finalization callback.
                    try {
                        // Note: If client is not connected then Disposing is enough, since the service does not have any information about this proxy
                        if (client.IsStarted) {
                            client.FireInstanceUnregistered(internalInstanceId);
                        }
                    } catch {
                    }
                });

            return (T)proxy;
        }
    }
}
