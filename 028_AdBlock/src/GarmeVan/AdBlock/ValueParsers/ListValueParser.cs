/*
 * Reads a '|'-separated value list for one option from the shared cursor, skipping one leading '='
 * and stopping on the next ',', which is left for the caller, or at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using GarmeVan.Adblock.Rules;

namespace GarmeVan.Adblock.ValueParsers
{
	public class ListValueParser : ValueParser
	{
		private readonly Action<RuleSettings, string[]> _onParsed;

		public ListValueParser([NotNull] Action<RuleSettings, string[]> onParsed)
		{
			_onParsed = onParsed;
		}

		public override void ParseValue([NotNull] string key, [NotNull][UsedImplicitly] ref int index, [NotNull] string ruleSettingsString, [NotNull] RuleSettings settings)
		{
			if (index < ruleSettingsString.Length && ruleSettingsString[index] == '=')
			{
				index++;
			}
			List<string> list = new List<string>();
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
					list.Add(stringBuilder.ToString());
					stringBuilder.Clear();
				}
				else
				{
					stringBuilder.Append(c);
				}
				index++;
			}
			// Segments between pipes are kept even when empty, but an empty last segment is
			// dropped: "a||b" gives ["a","","b"], "a|" gives ["a"], and an empty value gives an
			// empty array.
			if (stringBuilder.Length > 0)
			{
				list.Add(stringBuilder.ToString());
			}
			_onParsed(settings, list.ToArray());
		}
	}
}
