/*
 * Expands @{Name} and @{Name:parameters} macros in text by asking variable handlers in turn until
 * one claims the name. Expand splits each distinct macro at its first colon and calls GetVariable.
 * When the handler allows it, GetVariable calls Expand again on a string result. Well-known, CSIDL
 * and registry handlers are registered at construction, plus a start-page handler when a container
 * is given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DryIoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Environment;

namespace GarmeVan.Modules.Environment
{
	public class Environment : IEnvironment
	{
		/// <summary>
		/// ConcurrentBag keeps no order, so if two registered handlers claim the same name,
		/// registration order does not decide which one answers.
		/// </summary>
		private readonly ConcurrentBag<IEnvironmentVariableHandler> variableHandlers = new ConcurrentBag<IEnvironmentVariableHandler>();

		/// <summary>
		/// The match is non-greedy, so each macro ends at the first closing brace: '@{A}x@{B:1}'
		/// yields 'A' and 'B:1'.
		/// </summary>
		private readonly Regex variableRegex = new Regex(@"@\{(.*?)\}", RegexOptions.Compiled);

		public Environment(JsonSerializer serializer, Container container = null)
		{
			RegisterVariableHandler(new WellKnownEnvironmentVariableHandler());
			RegisterVariableHandler(new CSIDLVariableHandler());
			RegisterVariableHandler(new RegistryVariableHandler(serializer));
			if (container != null)
			{
				RegisterVariableHandler(new StartpageVariableHandler(container));
			}
			// Resolving UserData needs the handlers registered above. If no handler claims the
			// name, the constructor throws ArgumentException.
			Directory.CreateDirectory(GetWellKnownVariable(WellKnownEnvironmentVariables.UserData).ToString());
		}

		public JToken GetWellKnownVariable(WellKnownEnvironmentVariables variable, string parameters = null, ExpandOptions expandOptions = null)
		{
			return GetVariable(variable.ToString(), parameters, expandOptions);
		}

		public JToken GetVariable(string variable, string parameters = null, ExpandOptions expandOptions = null)
		{
			if (expandOptions == null)
			{
				expandOptions = new ExpandOptions();
			}
			EnvironmentVariableHandlerResult result = findVariableHandlerAndResolveVariable(variable, parameters, expandOptions);
			if (result == null)
			{
				throw new ArgumentException("The variable '" + variable + "' could not be resolved.", nameof(variable));
			}
			// Only string values are re-expanded, and with the same options, so nested macros
			// follow the same rules.
			if (result.SupportsSubMacroExpansion && result.Value?.Type == JTokenType.String)
			{
				return Expand(result.Value.ToString(), expandOptions);
			}
			return result.Value;
		}

		public string Expand(string text, ExpandOptions expandOptions = null)
		{
			if (text == null)
			{
				return string.Empty;
			}
			if (expandOptions == null)
			{
				expandOptions = new ExpandOptions();
			}
			List<string> variableMacros = getVariableMacros(text);
			if (variableMacros.Count > 0)
			{
				foreach (string macro in variableMacros)
				{
					// Only the first colon splits, so 'Registry:HKEY_CURRENT_USER\Software:x'
					// keeps 'HKEY_CURRENT_USER\Software:x' as its parameters.
					string[] parts = macro.Split(new char[1] { ':' }, 2);
					string name = parts[0];
					string parameters = ((parts.Length == 2) ? parts[1] : string.Empty);
					try
					{
						string value = GetVariable(name, parameters, expandOptions)?.ToString() ?? string.Empty;
						// Replace substitutes every occurrence, which is why the macro list was
						// made distinct.
						text = text.Replace("@{" + macro + "}", value);
					}
					catch (ArgumentException)
					{
						// With KeepUnresolvedVariables the macro text stays in the output
						// unchanged. Otherwise the first failure aborts the whole expansion.
						if (!expandOptions.KeepUnresolvedVariables)
						{
							throw;
						}
					}
				}
			}
			if (expandOptions.ExpandSystemEnvironmentPathVariables)
			{
				text = System.Environment.ExpandEnvironmentVariables(text);
			}
			return text;
		}

		public void RegisterVariableHandler(IEnvironmentVariableHandler handler)
		{
			variableHandlers.Add(handler);
		}

		private EnvironmentVariableHandlerResult findVariableHandlerAndResolveVariable(string variable, string parameters, ExpandOptions expandOptions)
		{
			// Handlers from the options are tried before registered ones, and the first TryHandle
			// that returns true wins.
			foreach (IEnvironmentVariableHandler handler in expandOptions.AdditionalVariableHandlers?.Concat(variableHandlers) ?? Enumerable.Empty<IEnvironmentVariableHandler>().Concat(variableHandlers))
			{
				if (handler.TryHandle(variable, parameters, expandOptions, out EnvironmentVariableHandlerResult result))
				{
					return result;
				}
			}
			return null;
		}

		private List<string> getVariableMacros(string text)
		{
			List<string> list = new List<string>();
			foreach (Match match in variableRegex.Matches(text))
			{
				list.Add(match.Groups[1].Value);
			}
			return list.Distinct().ToList();
		}
	}
}
