/*
 * Describes an exported method: its return type, an invoker delegate obtained from
 * DelegateExtractor, and parameter descriptors. IsAsync and HasReturnValue are derived from the
 * return type; DontWait comes from the attribute and is false when there is none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JsonRPC.Delegates;
using Newtonsoft.Json;

namespace JsonRPC.Reflection
{
	public class MethodDescriptor : MemberDescriptor
	{
		[JsonIgnore]
		public MethodCallInvokeDelegate Invoker;

		[JsonIgnore]
		public MethodInfo MethodInfo;

		[JsonIgnore]
		public ParameterDescriptor[] Parameters;

		[JsonIgnore]
		public System.Type ReturnType;

		public bool IsAsync => typeof(Task).IsAssignableFrom(ReturnType);
		public bool HasReturnValue => ReturnType != typeof(void);

		/// <summary>
		/// Uses the method's own RPCAttribute with no owner and no mapping, so the parameters come
		/// from methodInfo itself.
		/// </summary>
		public MethodDescriptor(MethodInfo methodInfo)
			: this(null, methodInfo.GetCustomAttribute<RPCAttribute>(), methodInfo.DeclaringType, methodInfo, null)
		{
		}

		public MethodDescriptor(RPCTypeInfo owner, RPCAttribute rpcAttribute, System.Type type, MethodInfo methodInfo, TypeEx.MemberMapping memberMapping)
			: base(owner, rpcAttribute, methodInfo, memberMapping)
		{
			ReturnType = methodInfo.ReturnType;
			MethodInfo = methodInfo;
			Invoker = DelegateExtractor.GetDelegate(type, methodInfo);

			// When a member mapping is given, its declared member supplies the parameter list
			// instead of the implementing method.
			Parameters = ((MethodInfo)(memberMapping?.DeclaredMemberInfo ?? methodInfo)).GetParameters()
				.Select(p => new ParameterDescriptor(p))
				.ToArray();
		}

		public bool DontWait => rpcAttribute?.DontWait ?? false;

		public override string ToString()
		{
			var args = string.Join(", ", Parameters.Select(e => e.ParameterInfo.Name));
			return MemberName + "(" + args + ")";
		}

		public override IEnumerable<System.Type> GetEnums()
		{
			// Unwraps only one level: Task<Color> yields Color, but Task<Color[]> or a
			// two-argument generic such as Dictionary<K, Color> yields nothing for the return
			// type.
			if (ReturnType.IsEnum)
			{
				yield return ReturnType;
			}
			else if (ReturnType.IsGenericType)
			{
				var generic = ReturnType.GetGenericArguments();
				if (generic.Length == 1 && generic[0].IsEnum)
				{
					yield return generic[0];
				}
			}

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
