/*
 * Turns JSON tokens that describe remote instances into local proxies. TryGet recognizes an object
 * carrying the "$uniqueIdentifier" and "$rpcType" markers, or an array whose first element is such
 * an object, and gets each proxy from the client through its generic GetProxy. Create goes around
 * the client and asks the first IProxyFactory among the auxiliary modules to build a proxy.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Proxies {
    public static class Proxy {
        public static bool TryGet(JToken source, MessageClient client, out object result) {
            Type dummy;
            // Callers that do not need the resolved interface type discard it here.
            return TryGet(source: source, client: client, result: out result, rpcType: out dummy);
        }

        public static bool TryGet(JToken source, MessageClient client, out object result, out Type rpcType) {
            result = null;
            rpcType = null;

            // Only objects and arrays can hold proxies; every other token type, and an object
            // without the identifier marker, returns false with both outputs null.
            switch (source.Type) {
                case JTokenType.Object:
                    if (source["$uniqueIdentifier"] != null) {
                        var rpcTypeName = source.Value<string>("$rpcType");
                        rpcType = Type.GetType(rpcTypeName);
                        // Unlike an unmarked object, a marked object whose type name is unknown,
                        // is not an interface or is an open generic throws instead of returning
                        // false.
                        if (rpcType == null || !rpcType.IsInterface || rpcType.ContainsGenericParameters) {
                            throw new InvalidOperationException("'" + rpcTypeName + "' is not a proxy interface type.");
                        }

                        result = Get(rpcType, client, source.Value<string>("$uniqueIdentifier"));
                        return true;
                    }

                    break;
                case JTokenType.Array:

                    var arraySource = (JArray)source;
                    if (arraySource.Count > 0) {
                        object firstElement;
                        // The first element decides the element type: for two marked IFoo objects
                        // an IFoo[2] is made; an empty array, or one whose first element is not a
                        // proxy, returns false.
                        if (TryGet(source: arraySource[0], client: client, result: out firstElement, rpcType: out rpcType)) {
                            var array = Array.CreateInstance(rpcType, arraySource.Count);

                            for (var i = 0; i < arraySource.Count; i++) {
                                object current;
                                // Later elements that are not proxies stay null in the array.
                                if (TryGet(source: arraySource[i], client: client, result: out current)) {
                                    array.SetValue(current, i);
                                }
                            }

                            result = array;
                            return true;
                        }
                    }

                    break;
            }

            return false;
        }

        public static T Get<T>(MessageClient client, string instanceId) where T : class {
            return client.GetProxy<T>(instanceId);
        }

        public static object Get(Type T, MessageClient client, string instanceId) {
            // Note: This dirty hack seem to be the only way to do this, because the InternalsVisibleToAttribute on the assemblys did not work for ILProxy
            return client.GetType().GetMethod("GetProxy").MakeGenericMethod(T).Invoke(client, new object[] { instanceId });
        }

        internal static T Create<T>(MessageClient client, string instanceId) where T : class {
            // The first module that is a proxy factory is used; any later ones are never asked.
            foreach (var module in AuxiliaryModules.Modules) {
                var factory = module as IProxyFactory;
                if (factory != null) {
                    return factory.CreateProxy<T>(client, instanceId);
                }
            }

            throw new InvalidOperationException("No Proxy Factory module is available.");
        }

        internal static object Create(Type T, MessageClient client, string instanceId) {
            foreach (var module in AuxiliaryModules.Modules) {
                var factory = module as IProxyFactory;
                if (factory != null) {
                    return factory.CreateProxy(T, client, instanceId);
                }
            }

            throw new InvalidOperationException("No Proxy Factory module is available.");
        }
    }
}
