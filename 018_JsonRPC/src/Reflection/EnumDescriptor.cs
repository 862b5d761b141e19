/*
 * Describes an enum for export: its name and member names in lower camel case, with each member's
 * numeric value widened to long.
 */
using System;
using System.Linq;

namespace JsonRPC.Reflection
{
	public class EnumDescriptor
	{
		public string Name { get; }
		public string[] ValueNames { get; }
		public long[] Values { get; }

		public EnumDescriptor(Type enumType)
		{
			Name = RPCAttribute.MakeLowerCamelCase(enumType.Name);
			ValueNames = Enum.GetNames(enumType).Select(RPCAttribute.MakeLowerCamelCase).ToArray();
			Values = Enum.GetValues(enumType).Cast<object>().Select(Convert.ToInt64).ToArray();
		}
	}
}
