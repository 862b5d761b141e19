/*
 * Describes where a window may be placed: either a named area or a raw area, plus a restrict mode
 * and a minimize flag. The constructor defaults to KeepInArea, UseAreaName, a preset area name and
 * minimizing allowed. Equality compares all settings except that RawArea is ignored while the mode
 * is UseAreaName, so two configs with the same name but different raw areas are equal.
 */
using System;

namespace GarmeVan.Configuration
{
	public class WindowAreaRestrictionConfig : IEquatable<WindowAreaRestrictionConfig>
	{
		private bool allowMinimizing;

		private string areaName;

		private RawArea rawArea;

		private WindowAreaMode windowAreaMode;

		private WindowAreaRestrictMode windowAreaRestrictMode;

		public bool AllowMinimizing
		{
			get
			{
				return allowMinimizing;
			}
			set
			{
				allowMinimizing = value;
			}
		}

		public string AreaName
		{
			get
			{
				return areaName;
			}
			set
			{
				areaName = value;
			}
		}

		public RawArea RawArea
		{
			get
			{
				return rawArea;
			}
			set
			{
				rawArea = value;
			}
		}

		public WindowAreaMode WindowAreaMode
		{
			get
			{
				return windowAreaMode;
			}
			set
			{
				windowAreaMode = value;
			}
		}

		public WindowAreaRestrictMode WindowAreaRestrictMode
		{
			get
			{
				return windowAreaRestrictMode;
			}
			set
			{
				windowAreaRestrictMode = value;
			}
		}

		public WindowAreaRestrictionConfig()
		{
			WindowAreaRestrictMode = GarmeVan.Configuration.WindowAreaRestrictMode.KeepInArea;
			WindowAreaMode = GarmeVan.Configuration.WindowAreaMode.UseAreaName;
			// The default name comes from the v.bz lookup. AreaName is compared in Equals even
			// after WindowAreaMode is switched away from UseAreaName.
			AreaName = v.bz(1277043947);
			AllowMinimizing = true;
		}

		public bool Equals(WindowAreaRestrictionConfig other)
		{
			if (other == null)
			{
				return false;
			}
			// RawArea is checked with object.Equals only when the mode is not UseAreaName;
			// AreaName is always compared with string equality, so null and empty count as
			// different.
			if (WindowAreaRestrictMode == other.WindowAreaRestrictMode && WindowAreaMode == other.WindowAreaMode && AreaName == other.AreaName && (WindowAreaMode == GarmeVan.Configuration.WindowAreaMode.UseAreaName || object.Equals(RawArea, other.RawArea)))
			{
				return AllowMinimizing == other.AllowMinimizing;
			}
			return false;
		}

		public override string ToString()
		{
			// Hide needs no area, so only the mode is formatted.
			if (WindowAreaRestrictMode == WindowAreaRestrictMode.Hide)
			{
				return string.Format(v.bz(1277043959), WindowAreaRestrictMode);
			}
			// The choice depends on whether AreaName is empty, not on WindowAreaMode: a config
			// with a mode other than UseAreaName but a non-empty name still prints the name.
			if (string.IsNullOrEmpty(AreaName))
			{
				return string.Format(v.bz(1277043981), WindowAreaRestrictMode, RawArea);
			}
			return string.Format(v.bz(1277043981), WindowAreaRestrictMode, AreaName);
		}
	}
}
