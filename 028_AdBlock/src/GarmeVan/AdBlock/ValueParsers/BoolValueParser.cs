/*
 * Adapts the include/exclude parser to a bool: a plain option name stores true, one prefixed with
 * '~' stores false.
 */
using System;
using JetBrains.Annotations;
using GarmeVan.Adblock.Rules;

namespace GarmeVan.Adblock.ValueParsers
{
	public class BoolValueParser : ExcludeIncludeOptionValueParser
	{
		public BoolValueParser([NotNull] Action<RuleSettings, bool> onParsed)
			: base(delegate(RuleSettings r, ExcludeIncludeOption e)
			{
				onParsed(r, e == ExcludeIncludeOption.Include);
			})
		{
		}
	}
}
