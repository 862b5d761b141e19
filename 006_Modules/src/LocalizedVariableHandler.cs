/*
 * Handles only the environment variable named "String", compared without regard to case, by
 * treating the value as a localization key. Any other name returns false with a null result, so
 * another handler can take it.
 */
using System;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Environment;

sealed class LocalizedVariableHandler : IEnvironmentVariableHandler
{
	private readonly ILocalization Localization;

	public LocalizedVariableHandler(ILocalization localization)
	{
		Localization = localization;
	}

	public bool TryHandle(
		string variable, string value, ExpandOptions options, out EnvironmentVariableHandlerResult result)
	{
		result = null;

		if (variable.Equals("String", StringComparison.InvariantCultureIgnoreCase))
		{
			result = new EnvironmentVariableHandlerResult(Localization.GetString(value, options.StringOptions), true);
			return true;
		}
		return false;
	}
}
