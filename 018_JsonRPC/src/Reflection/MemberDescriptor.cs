/*
 * Base for method and event descriptors: it holds the reflected member, the owning type info, the
 * optional RPC attribute and the exported name. Subclasses report the enum types their signatures
 * use.
 */
using System.Collections.Generic;
using System.Reflection;
using JsonRPC.Delegates;
using Newtonsoft.Json;

namespace JsonRPC.Reflection
{
	public abstract class MemberDescriptor
	{
        [JsonIgnore]
        protected readonly RPCTypeInfo owner;
        [JsonIgnore]
        protected readonly RPCAttribute rpcAttribute;

		public abstract IEnumerable<System.Type> GetEnums();

		protected MemberDescriptor(RPCTypeInfo owner, RPCAttribute rpcAttribute, MemberInfo member, TypeEx.MemberMapping memberMapping)
		{
			Member = member;
			this.owner = owner;
			this.rpcAttribute = rpcAttribute;
			// A Name set on the attribute wins; otherwise the CLR name is converted to lower camel
			// case.
			MemberName = rpcAttribute?.Name ?? JsonRPC.RPCAttribute.MakeLowerCamelCase(member.Name);
		}

		public string MemberName { get; }

		[JsonIgnore]
		public MemberInfo Member { get; }

		[JsonIgnore]
		public RPCAttribute RPCAttribute => rpcAttribute;
	}
}
