/*
 * Builds a duration text from days down to milliseconds. Zero parts are skipped, so a zero
 * TimeSpan gives an empty string.
 */
using System;
using System.Text;

namespace GarmeVan.Common
{
	public static class TimeSpanEx
	{
		public static string ToStringEx(this TimeSpan that)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(TimeSpanEx.FormatPart(that.Days, au.ly(-1790891099)));
			stringBuilder.Append(TimeSpanEx.FormatPart(that.Hours, au.ly(-1790891089)));
			stringBuilder.Append(TimeSpanEx.FormatPart(that.Minutes, au.ly(-1790891046)));
			stringBuilder.Append(TimeSpanEx.FormatPart(that.Seconds, au.ly(-1790891065)));
			stringBuilder.Append(TimeSpanEx.FormatPart(that.Milliseconds, au.ly(-1790891020)));
			// An empty char array makes TrimEnd remove trailing white space.
			return stringBuilder.ToString().TrimEnd(new char[0]);
		}

		internal static string FormatPart(int value, string unit)
		{
			if (value == 0)
			{
				return string.Empty;
			}
			// Only values above one get the plural suffix.
			string suffix = (value > 1) ? au.ly(-1790891034) : au.ly(-1790882712);
			return value.ToString() + au.ly(-1790882712) + unit + suffix;
		}
	}
}
