/*
 * Wraps a JSON value produced by a variable handler, together with whether nested macros inside it
 * may be expanded.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Contracts.Environment
{
	public class EnvironmentVariableHandlerResult
	{
		private readonly JToken _value;

		private readonly bool _supportsSubMacroExpansion;

		public EnvironmentVariableHandlerResult(JToken value, bool supportsSubMacroExpansion)
		{
			_value = value;
			_supportsSubMacroExpansion = supportsSubMacroExpansion;
		}

		public JToken Value => _value;

		public bool SupportsSubMacroExpansion => _supportsSubMacroExpansion;
	}
}
