/*
 * Reads a '|'-separated list like the list parser but splits it in two: entries starting with '~'
 * go, tilde removed, to the second array, and all others go to the first. For "a|~b|c" the
 * delegate receives ["a","c"] and ["b"]. One leading '=' is skipped, and the cursor ends on the
 * next ',' or at the string's end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using GarmeVan.Adblock.Rules;

namespace GarmeVan.Adblock.ValueParsers
{
	public class OnOffListValueParser : ValueParser
	{
		private readonly Action<RuleSettings, string[], string[]> _onParsed;

		public OnOffListValueParser([NotNull] Action<RuleSettings, string[], string[]> onParsed)
		{
			_onParsed = onParsed;
		}

		public override void ParseValue([NotNull] string key, [NotNull][UsedImplicitly] ref int index, [NotNull] string ruleSettingsString, [NotNull] RuleSettings settings)
		{
			if (index < ruleSettingsString.Length && ruleSettingsString[index] == '=')
			{
				index++;
			}
			List<string> included = new List<string>();
			List<string> excluded = new List<string>();
			StringBuilder stringBuilder = new StringBuilder();
			while (index < ruleSettingsString.Length)
			{
				char c = ruleSettingsString[index];
				bool isOptionEnd = c == ',';
				bool isSeparator = c == '|';
				if (isOptionEnd)
				{
					break;
				}
				if (isSeparator)
				{
					string text = stringBuilder.ToString();
					if (text.StartsWith("~"))
					{
						excluded.Add(text.Substring(1));
					}
					else
					{
						included.Add(text);
					}
					stringBuilder.Clear();
				}
				else
				{
					stringBuilder.Append(c);
				}
				index++;
			}
			// Stores the last entry, which has no '|' after it; an empty last entry is dropped, as
			// in the list parser.
			if (stringBuilder.Length > 0)
			{
				string lastValue = stringBuilder.ToString();
				if (lastValue.StartsWith("~"))
				{
					excluded.Add(lastValue.Substring(1));
				}
				else
				{
					included.Add(lastValue);
				}
				stringBuilder.Clear();
			}
			_onParsed(settings, included.ToArray(), excluded.ToArray());
		}
	}
}
