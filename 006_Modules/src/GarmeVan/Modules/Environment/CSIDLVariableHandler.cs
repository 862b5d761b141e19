/*
 * Answers the CSIDL variable by parsing its parameter as a System.Environment.SpecialFolder member
 * name and returning that folder's path with a trailing backslash, with sub-macro expansion off.
 */
using System;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Environment;

namespace GarmeVan.Modules.Environment
{
	public class CSIDLVariableHandler : IEnvironmentVariableHandler
	{
		public bool TryHandle(string variable, string parameters, ExpandOptions expandOptions, out EnvironmentVariableHandlerResult result)
		{
			result = null;
			if (variable.Equals("CSIDL", StringComparison.InvariantCultureIgnoreCase))
			{
				result = new EnvironmentVariableHandlerResult(getSpecialFolderPath(parameters), false);
				return true;
			}
			return false;
		}

		private JToken getSpecialFolderPath(string param)
		{
			System.Environment.SpecialFolder specialFolderCsidl;
			// An unknown name throws ArgumentException, which Expand can treat as unresolved. So
			// does the empty parameter that Expand passes for a bare @{CSIDL}.
			if (!Enum.TryParse(param, out specialFolderCsidl)) throw new ArgumentException("The variable 'CSIDL:" + param + "' is invalid.", nameof(param));
			return System.Environment.GetFolderPath(specialFolderCsidl) + @"\";
		}
	}
}
