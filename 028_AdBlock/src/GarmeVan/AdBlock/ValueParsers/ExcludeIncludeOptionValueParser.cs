/*
 * Parses flag options that take no value: the key's leading '~' selects Exclude, otherwise
 * Include, and the result goes to the stored delegate. The cursor is left untouched, so the caller
 * steps over the following delimiter.
 */
using System;
using JetBrains.Annotations;
using GarmeVan.Adblock.Rules;

namespace GarmeVan.Adblock.ValueParsers
{
	public class ExcludeIncludeOptionValueParser : ValueParser
	{
		private readonly Action<RuleSettings, ExcludeIncludeOption> _onParsed;

		public ExcludeIncludeOptionValueParser([NotNull] Action<RuleSettings, ExcludeIncludeOption> onParsed)
		{
			_onParsed = onParsed;
		}

		public override void ParseValue([NotNull] string key, [NotNull][UsedImplicitly] ref int index, [NotNull][UsedImplicitly] string ruleSettingsString, [NotNull] RuleSettings settings)
		{
			 ExcludeIncludeOption value = ((!key.StartsWith("~")) ? ExcludeIncludeOption.Include : ExcludeIncludeOption.Exclude);
			_onParsed(settings, value);
		}
	}
}
