/*
 * Describes an exported event. The base class records the wire name, and the parameters come from
 * the Invoke method of the event's delegate type, which carries the delegate's signature. ToString
 * renders the name with its parameter names, and GetEnums gathers enum types from every parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace JsonRPC.Reflection
{
    public class EventDescriptor : MemberDescriptor
    {
        [JsonIgnore]
        public EventInfo EventInfo;
        public ParameterDescriptor[] Parameters;

        public EventDescriptor(
            RPCTypeInfo owner, RPCAttribute rpcAttribute, System.Type type, EventInfo eventInfo,
            TypeEx.MemberMapping memberMapping
        ) : base(owner, rpcAttribute, eventInfo, memberMapping)
        {
            EventInfo = eventInfo;

            // For an EventHandler<T> event this yields the two parameters sender and e.
            Parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => new ParameterDescriptor(p))
                .ToArray();
        }

        public override string ToString()
        {
            var args = string.Join(", ", Parameters.Select(e => e.ParameterInfo.Name));
            return MemberName + "(" + args + ")";
        }

        public override IEnumerable<System.Type> GetEnums()
        {
            foreach (var p in Parameters)
            {
                foreach (var e in p.GetEnums())
                {
                    yield return e;
                }
            }
        }
    }
}
