/*
 * Pairs an area restriction with a window filter, a priority and a use-once flag, so the rule can
 * be compared and ordered with other IWindowRule objects. Full equality needs matching area
 * configs plus the shared rule fields, and ordering is left entirely to IWindowRuleEx.
 */
using System;

namespace GarmeVan.Configuration
{
	public class WindowAreaRestrictionRule : IEquatable<WindowAreaRestrictionRule>, IWindowRule, IEquatable<IWindowRule>, IComparable<IWindowRule>, IComparable<WindowAreaRestrictionRule>
	{
		private WindowAreaRestrictionConfig areaRestrictionConfig;

		private WindowFilter filter;

		private long priority;

		private bool useOnlyOnce;

		public WindowAreaRestrictionConfig AreaRestrictionConfig
		{
			get
			{
				return areaRestrictionConfig;
			}
			set
			{
				areaRestrictionConfig = value;
			}
		}

		public WindowFilter Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
			}
		}

		public long Priority
		{
			get
			{
				return priority;
			}
			set
			{
				priority = value;
			}
		}

		public bool UseOnlyOnce
		{
			get
			{
				return useOnlyOnce;
			}
			set
			{
				useOnlyOnce = value;
			}
		}

		public WindowAreaRestrictionRule()
		{
			// Both members start non-null; the Equals overloads call Equals on them, so they rely
			// on this unless a setter stores null.
			AreaRestrictionConfig = new WindowAreaRestrictionConfig();
			Filter = new WindowFilter();
		}

		public bool Equals(WindowAreaRestrictionRule other)
		{
			if (other == null)
			{
				return false;
			}
			// The area config is compared first; only if it matches are the fields shared by all
			// rules checked.
			if (AreaRestrictionConfig.Equals(other.AreaRestrictionConfig))
			{
				return Equals((IWindowRule)other);
			}
			return false;
		}

		public bool Equals(IWindowRule other)
		{
			if (other == null)
			{
				return false;
			}
			// Compares only the members common to IWindowRule, so any rule with equal UseOnlyOnce,
			// Priority and Filter counts as equal here, whatever its concrete type.
			if (UseOnlyOnce == other.UseOnlyOnce && Priority == other.Priority)
			{
				return Filter.Equals(other.Filter);
			}
			return false;
		}

		public int CompareTo(IWindowRule other)
		{
			return IWindowRuleEx.CompareTo(this, other);
		}

		public int CompareTo(WindowAreaRestrictionRule other)
		{
			// Casting to IWindowRule sends both overloads through the same comparison, so they
			// always give the same order.
			return CompareTo((IWindowRule)other);
		}

		public override string ToString()
		{
			return string.Format(v.bz(1277043994), AreaRestrictionConfig, Filter);
		}
	}
}
