/*
 * Reads one option's value as raw text: skips one '=' after the name, then takes every character,
 * '|' included, up to the next ',' or the end, leaving the cursor there. A name with no value
 * yields an empty string.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using GarmeVan.Adblock.Rules;

namespace GarmeVan.Adblock.ValueParsers
{
	public class StringValueParser : ValueParser
	{
		private readonly Action<RuleSettings, string> _onParsed;

		public StringValueParser([NotNull] Action<RuleSettings, string> onParsed)
		{
			_onParsed = onParsed;
		}

		public override void ParseValue([NotNull] string key, [NotNull][UsedImplicitly] ref int index, [NotNull] string ruleSettingsString, [NotNull] RuleSettings settings)
		{
			if (index < ruleSettingsString.Length && ruleSettingsString[index] == '=')
			{
				index++;
			}
			StringBuilder stringBuilder = new StringBuilder();
			while (index < ruleSettingsString.Length)
			{
				char c = ruleSettingsString[index];
				if (c == ',')
				{
					break;
				}
				stringBuilder.Append(c);
				index++;
			}
			_onParsed(settings, stringBuilder.ToString());
		}
	}
}
