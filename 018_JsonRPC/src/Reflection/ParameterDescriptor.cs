/*
 * Wraps a reflected parameter and its type, and reports the enum type it refers to.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JsonRPC.Reflection
{
	public class ParameterDescriptor
	{
		[JsonIgnore]
		public readonly System.Reflection.ParameterInfo ParameterInfo;

		[JsonIgnore]
		public readonly System.Type Type;

		public ParameterDescriptor(System.Reflection.ParameterInfo parameterInfo)
		{
			ParameterInfo = parameterInfo;
			Type = parameterInfo.ParameterType;
		}

		public IEnumerable<System.Type> GetEnums()
		{
			// Counts a direct enum or the only argument of a one-argument generic, e.g.
			// Nullable<Color> or List<Color> yields Color. Color[] is not generic and yields
			// nothing.
			if (Type.IsEnum)
			{
				yield return Type;
			}
			else if (Type.IsGenericType)
			{
				var generic = Type.GetGenericArguments();
				if (generic.Length == 1 && generic[0].IsEnum)
				{
					yield return generic[0];
				}
			}
		}
	}
}
