/*
 * Options for variable expansion.
 */
using GarmeVan.Modules.Contracts.Localization;

namespace GarmeVan.Modules.Contracts.Environment
{
	public class ExpandOptions
	{
		/// <summary>
		/// Extra handlers default to an empty array; unresolved variables are dropped unless
		/// KeepUnresolvedVariables is set, and StringOptions stays null unless supplied.
		/// </summary>
		public IEnvironmentVariableHandler[] AdditionalVariableHandlers = new IEnvironmentVariableHandler[0];

		public bool ExpandSystemEnvironmentPathVariables = true;

		public bool KeepUnresolvedVariables;

		public GetStringOptions StringOptions;
	}
}
