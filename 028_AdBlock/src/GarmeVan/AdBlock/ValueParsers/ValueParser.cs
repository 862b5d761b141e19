/*
 * Base for option parsers, which read any value from index onward and store it in settings.
 */
using JetBrains.Annotations;
using GarmeVan.Adblock.Rules;

namespace GarmeVan.Adblock.ValueParsers
{
	public abstract class ValueParser
	{
		public abstract void ParseValue([NotNull] string key, [NotNull] ref int index, [NotNull] string ruleSettingsString, [NotNull] RuleSettings settings);
	}
}
