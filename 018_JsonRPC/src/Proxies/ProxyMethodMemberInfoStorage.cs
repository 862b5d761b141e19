/*
 * Caches, per interface type, how each member name seen by a proxy maps to a method, property or
 * event. GetStorageForType hands out one shared storage per type, kept in a static locked list
 * that nothing removes from. Each storage resolves a name once through FindMember and reuses the
 * result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JsonRPC.Reflection;

namespace JsonRPC.Proxies {
    class ProxyMethodMemberInfoStorage {
        private readonly ConcurrentDictionary<string, ProxyMemberInfo> members = new ConcurrentDictionary<string, ProxyMemberInfo>();
        public readonly RPCTypeInfo RPCTypeInfo;

        public readonly Type Type;

        public ProxyMethodMemberInfoStorage(Type type) {
            this.Type = type;
            this.RPCTypeInfo = RPCTypeInfoDatabase.Get(this.Type);
        }

        private static readonly List<ProxyMethodMemberInfoStorage> storages = new List<ProxyMethodMemberInfoStorage>();

        public static ProxyMethodMemberInfoStorage GetStorageForType(Type type) {
            lock (storages) {
                // Types are found by a linear scan, and the lock keeps it consistent with the Add
                // below.
                var storage = storages.FirstOrDefault(s => s.Type == type);
                if (storage != null) {
                    return storage;
                }

                storage = new ProxyMethodMemberInfoStorage(type);
                storages.Add(storage);

                return storage;
            }
        }

        public ProxyMemberInfo GetProxyMethodMemberInfo(string methodName) {
            if (this.members.TryGetValue(methodName, out var storage)) {
                return storage;
            }

            storage = FindMember(methodName);
            // Two threads may resolve the same name at once; only the first result is stored,
            // though each caller gets the one it built.
            this.members.TryAdd(methodName, storage);

            return storage;
        }

        private ProxyMemberInfo FindMember(string name) {
            // Accessor names lose their prefix: "get_Count" and "set_Count" both look for "Count",
            // and "remove_Changed" looks for "Changed"; any other name is used whole.
            var hasAccessorPrefix = name.StartsWith("get_", StringComparison.Ordinal) || name.StartsWith("set_", StringComparison.Ordinal) || name.StartsWith("add_", StringComparison.Ordinal) || name.StartsWith("remove_", StringComparison.Ordinal);
            var realName = hasAccessorPrefix ? name.Substring(name.IndexOf('_') + 1) : name;

            // Try to find methods
            MemberDescriptor member = this.RPCTypeInfo.MethodDescriptors.FirstOrDefault(m => m.Member.Name == realName) as MemberDescriptor;

            // If no method found, try to find properties
            if (member == null) {
                member = this.RPCTypeInfo.PropertyDescriptors.FirstOrDefault(m => m.Member.Name == realName) as MemberDescriptor;
            }

            // If still no member register, try to find events
            if (member == null) {
                member = this.RPCTypeInfo.EventDescriptors.FirstOrDefault(m => m.Member.Name == realName) as MemberDescriptor;
            }

            switch (member) {
                case PropertyDescriptor _:
                    // The original name still has its prefix, so it decides getter or setter and
                    // add or remove; a method without an RPC attribute does not use notify.
                    return new ProxyPropertyInfo { Descriptor = member, IsSet = name.StartsWith("set_", StringComparison.Ordinal) };
                case MethodDescriptor _:
                    return new ProxyMethodInfo { Descriptor = member, UseNotify = member.RPCAttribute?.DontWait ?? false };
                case EventDescriptor _:
                    return new ProxyEventInfo { Descriptor = member, IsAdd = name.StartsWith("add_", StringComparison.Ordinal) };
            }

            // Will break if Debugger is attached
            if (System.Diagnostics.Debugger.IsAttached) {
                System.Diagnostics.Debugger.Break();
            }

            throw new NotImplementedException("Proxy does not implement '" + name + "'. Maybe the [RPC] attribute is missing.");
        }
    }
}
