/*
 * Answers the Registry variable by reading the registry value named by its parameter and
 * converting it to a JToken with the given serializer, with sub-macro expansion off.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Environment;

namespace GarmeVan.Modules.Environment
{
	public class RegistryVariableHandler : IEnvironmentVariableHandler
	{
		private readonly JsonSerializer serializer;

		public RegistryVariableHandler(JsonSerializer serializer)
		{
			this.serializer = serializer;
		}

		public bool TryHandle(string variable, string parameters, ExpandOptions expandOptions, out EnvironmentVariableHandlerResult result)
		{
			result = null;
			if (variable.Equals("Registry", StringComparison.InvariantCultureIgnoreCase))
			{
				result = new EnvironmentVariableHandlerResult(getRegistryKey(parameters), false);
				return true;
			}
			return false;
		}

		private JToken getRegistryKey(string param)
		{
			// Everything before the last backslash is the key path, and the last segment is the
			// value name: 'HKEY_CURRENT_USER\Software\App\Theme' reads value 'Theme' under
			// 'HKEY_CURRENT_USER\Software\App'.
			string[] parts = param.Split(new char[1] { '\\' });
			string keyPath = string.Join(@"\", parts.Take(parts.Length - 1).ToArray());
			string valueName = parts.Last();
			return JToken.FromObject(Microsoft.Win32.Registry.GetValue(keyPath, valueName, null), serializer);
		}
	}
}
