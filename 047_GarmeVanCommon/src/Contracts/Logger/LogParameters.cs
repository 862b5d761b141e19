/*
 * Stores internal log parameters in an ordinary string dictionary by putting a private marker in
 * front of their keys, so they travel alongside public parameters and can be found, added or
 * removed again. Callers create or extend a dictionary with AddInternalParameter and read it with
 * HasInternalParameter or TryGetInternalParameter. ClearInternalParameters returns a copy without
 * the marked entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Common.Contracts.Logger
{
	public static class LogParameters
	{
		private const string WriteLogRequestDataIntern = "__intern__";

		/// <summary>Parameter of an idle log entry: how long the screensaver is held off (004 RemoteActivityReporter).</summary>
		public const string SuppressScreensaver = "SuppressScreensaver";

		public static bool HasInternalParameter(IDictionary<string, string>? parameters, string parameterName)
		{
			// A null dictionary counts as not having the parameter.
			return parameters?.ContainsKey(WriteLogRequestDataIntern + parameterName) ?? false;
		}

		public static bool TryGetInternalParameter(IDictionary<string, string>? parameters, string parameterName, out string? result)
		{
			// The out value is set first so it is null whenever the lookup fails or the dictionary
			// is null.
			result = null;
			return parameters?.TryGetValue(WriteLogRequestDataIntern + parameterName, out result) ?? false;
		}

		public static Dictionary<string, string> AddInternalParameter(string parameterName, string value)
		{
			var result = new Dictionary<string, string>();
			AddInternalParameter(ref result, parameterName, value);
			return result;
		}

		/// <summary>
		/// Takes the dictionary by ref so it can create one when null. An existing entry with the
		/// same name is overwritten.
		/// </summary>
		public static void AddInternalParameter(ref Dictionary<string, string>? parameters, string parameterName, string value)
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, string>();
			}
			parameters[WriteLogRequestDataIntern + parameterName] = value;
		}

		public static IDictionary<string, string>? ClearInternalParameters(IDictionary<string, string>? parameters)
		{
			if (parameters == null)
				return null;

			// Builds a new dictionary and leaves the input unchanged. For example,
			// {"__intern__X":"1","Y":"2"} becomes {"Y":"2"}.
			return parameters
				.Where(x => !x.Key.StartsWith(WriteLogRequestDataIntern))
				.ToDictionary(x => x.Key, x => x.Value);
		}
	}
}
