/*
 * Resolves variables from a case-insensitive name table, where each entry is a function from the
 * parameter text to a value. Constant tables are wrapped so that every entry ignores its
 * parameter. Each result carries one handler-wide flag telling Environment whether a string value
 * may be expanded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Environment;

namespace GarmeVan.Modules.Environment
{
	public class DictionaryVariableHandler : IEnvironmentVariableHandler
	{
		private Dictionary<string, Func<string, JToken>> dictionary;

		private bool supportsSubMacroExpansion;

		public DictionaryVariableHandler(Dictionary<string, JToken> dictionary, bool supportsSubMacroExpansion = false)
		{
			Initialize(dictionary, supportsSubMacroExpansion);
		}

		public DictionaryVariableHandler(Dictionary<string, Func<string, JToken>> dictionary, bool supportsSubMacroExpansion = false)
		{
			Initialize(dictionary, supportsSubMacroExpansion);
		}

		public DictionaryVariableHandler()
		{
			// The field is still false at this point, so a handler built this way starts empty
			// with sub-macro expansion off. Either Initialize overload can later replace both.
			Initialize(new Dictionary<string, JToken>(), supportsSubMacroExpansion);
		}

		public void Initialize(Dictionary<string, JToken> dictionary, bool supportsSubMacroExpansion = false)
		{
			this.supportsSubMacroExpansion = supportsSubMacroExpansion;
			this.dictionary = dictionary.ToDictionary<KeyValuePair<string, JToken>, string, Func<string, JToken>>((KeyValuePair<string, JToken> kv) => kv.Key, delegate(KeyValuePair<string, JToken> kv)
			{
				// The parameter is ignored, so @{Name:x} and @{Name} return the same token.
				return (string parameters) => kv.Value;
			}, StringComparer.InvariantCultureIgnoreCase);
		}

		public void Initialize(Dictionary<string, Func<string, JToken>> dictionary, bool supportsSubMacroExpansion = false)
		{
			this.supportsSubMacroExpansion = supportsSubMacroExpansion;
			// The entries are copied into a new case-insensitive dictionary. Keys that differ only
			// in case, such as 'Path' and 'PATH', make ToDictionary throw ArgumentException, and
			// later changes to the caller's dictionary are not seen.
			this.dictionary = dictionary.ToDictionary((KeyValuePair<string, Func<string, JToken>> kv) => kv.Key, (KeyValuePair<string, Func<string, JToken>> kv) => kv.Value, StringComparer.InvariantCultureIgnoreCase);
		}

		public bool TryHandle(string variable, string parameters, ExpandOptions expandOptions, out EnvironmentVariableHandlerResult result)
		{
			result = null;
			if (dictionary.TryGetValue(variable, out Func<string, JToken> func))
			{
				// The function runs on every lookup, not once at initialization.
				result = new EnvironmentVariableHandlerResult(func(parameters), supportsSubMacroExpansion);
				return true;
			}
			return false;
		}
	}
}
