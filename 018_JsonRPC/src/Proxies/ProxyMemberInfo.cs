/*
 * Resolved proxy members of three kinds. Each wraps a descriptor and a flag chosen from the called
 * accessor or from the method's attribute. The typed accessors cast the shared descriptor, so they
 * throw for a descriptor of another kind.
 */
using System.Reflection;
using JsonRPC.Reflection;

namespace JsonRPC.Proxies {
    abstract class ProxyMemberInfo {
        public MemberDescriptor Descriptor;
    }

    class ProxyMethodInfo : ProxyMemberInfo {
        public MethodDescriptor MethodDescriptor => (MethodDescriptor)this.Descriptor;

        public MethodInfo MethodInfo => this.MethodDescriptor.MethodInfo;

        public bool UseNotify;
    }

    class ProxyEventInfo : ProxyMemberInfo {
        public EventDescriptor EventDescriptor => (EventDescriptor)this.Descriptor;

        public EventInfo EventInfo => this.EventDescriptor.EventInfo;

        public bool IsAdd;
    }

    class ProxyPropertyInfo : ProxyMemberInfo {
        public PropertyDescriptor PropertyDescriptor => (PropertyDescriptor)this.Descriptor;

        public PropertyInfo PropertyInfo => this.PropertyDescriptor.PropertyInfo;

        public bool IsSet;
    }
}
