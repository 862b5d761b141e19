/*
 * Represents a color as hue, saturation and lightness, converts it to RgbColor with a closed-form
 * formula, and parses color text into it. Every Set/Add method returns a new instance instead of
 * changing this one. TryParse tries eight parsers in a fixed order, each backed by one of the
 * static regexes or a name lookup, and stops at the first success. The hex and rgb() parsers build
 * an RgbColor first and convert it with ToHSL, while the hsl() parsers build the HslColor
 * directly.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GarmeVan.Common.Colors
{
	public partial class HslColor : ColorBase
	{
		/// <summary>
		/// Hue is in degrees, and saturation and lightness are fractions. The constructor stores
		/// all three unchanged; only SetHue, SetSaturation and SetLightness wrap or clamp them.
		/// </summary>
		public readonly float Hue;
		public readonly float Lightness;
		public readonly float Saturation;

		/// <summary>
		/// The parameter order is hue, saturation, lightness, which differs from the order the
		/// fields are declared in.
		/// </summary>
		public HslColor(float hue, float saturation, float lightness, byte alpha = 255) : base(alpha)
		{
			this.Hue = hue;
			this.Lightness = lightness;
			this.Saturation = saturation;
		}

		/// <summary>
		/// Each parser checks an exact Groups.Count, which is its capture groups plus one for the
		/// whole match: 4 for hsl, rgb, rgb6 and rgb3, and 5 for hsla, rgba and rgb8. The three hex
		/// patterns ignore case.
		/// </summary>
		private static readonly Regex hslRegEx = new Regex(au.ly(-1790871566));
		private static readonly Regex hslaRegEx = new Regex(au.ly(-1790871781));
		private static readonly Regex rgbRegEx = new Regex(au.ly(-1790871724));
		private static readonly Regex rgbaRegEx = new Regex(au.ly(-1790871685));
		private static readonly Regex rgb8RegEx = new Regex(au.ly(-1790872398), RegexOptions.IgnoreCase);
		private static readonly Regex rgb6RegEx = new Regex(au.ly(-1790872336), RegexOptions.IgnoreCase);
		private static readonly Regex rgb3RegEx = new Regex(au.ly(-1790872575), RegexOptions.IgnoreCase);

		/// <summary>
		/// Gives -1 below mid lightness (0.5) and 1 at or above it.
		/// </summary>
		public int LightnessSign => Lightness < 0.5f ? -1 : 1;

		/// <summary>
		/// Returns the same instance, because the fields are readonly.
		/// </summary>
		public override HslColor ToHSL()
		{
			return this;
		}

		public override RgbColor ToRGB()
		{
			// a is saturation times the distance from lightness to the nearer end of [0,1], and
			// all three channels share it.
			var context = new RgbComponentContext { hslColor = this, a = this.Saturation * Math.Min(this.Lightness, 1f - this.Lightness) };

			// Offsets 0, 8 and 4 give red, green and blue. For hue 0, S 1, L 0.5 we get a = 0.5,
			// and the channels work out to 255, 0 and 0.
			return new RgbColor(
				RgbComponent(0f, ref context),
				RgbComponent(8f, ref context),
				RgbComponent(4f, ref context),
				this.Alpha);
		}

		public HslColor AddHue(float value)
		{
			return SetHue(Hue + value);
		}

		public HslColor AddLightness(float value)
		{
			return SetLightness(Lightness + value);
		}

		public HslColor AddSaturation(float value)
		{
			return SetSaturation(Saturation + value);
		}

		/// <summary>
		/// Wraps hue into range by whole turns: 370 becomes 10 and -30 becomes 330. Exactly 360 is
		/// kept, because the first loop only runs above 360.
		/// </summary>
		public HslColor SetHue(float hue)
		{
			while (hue > 360f)
			{
				hue -= 360f;
			}

			while (hue < 0f)
			{
				hue += 360f;
			}

			return new HslColor(hue, Saturation, Lightness, Alpha);
		}

		/// <summary>
		/// Clamps to [0,1]. SetSaturation below does the same.
		/// </summary>
		public HslColor SetLightness(float lightness)
		{
			if (lightness < 0f)
			{
				lightness = 0f;
			}

			if (lightness > 1f)
			{
				lightness = 1f;
			}

			return new HslColor(Hue, Saturation, lightness, Alpha);
		}

		public HslColor SetSaturation(float saturation)
		{
			if (saturation < 0f)
			{
				saturation = 0f;
			}

			if (saturation > 1f)
			{
				saturation = 1f;
			}

			return new HslColor(Hue, saturation, Lightness, Alpha);
		}

		/// <summary>
		/// Interpolates in RGB space, not HSL, then converts back. Each channel is truncated by the
		/// byte cast, so going from 0 to 255 at value 0.5 gives 127.
		/// </summary>
		public HslColor Lerp(HslColor other, float value)
		{
			RgbColor rgbColor1 = ToRGB();
			RgbColor rgbColor2 = other.ToRGB();

			return new RgbColor(
				(byte)Lerp(rgbColor1.Red, rgbColor2.Red, value),
				(byte)Lerp(rgbColor1.Green, rgbColor2.Green, value),
				(byte)Lerp(rgbColor1.Blue, rgbColor2.Blue, value),
				(byte)Lerp(rgbColor1.Alpha, rgbColor2.Alpha, value))
				.ToHSL();
		}

		/// <summary>
		/// Any ColorBase is converted to HSL and its three components are compared with exact float
		/// equality, after base.Equals has already passed.
		/// </summary>
		public override bool Equals(ColorBase other)
		{
			if (!base.Equals(other))
			{
				return false;
			}

			var hslOther = other.ToHSL();

			return Hue == hslOther.Hue && Lightness == hslOther.Lightness && Saturation == hslOther.Saturation;
		}

		public override int GetHashCode()
		{
			// Mixes the base hash with each component, multiplying by 23 between steps.
			int hash = base.GetHashCode() * 23;
			hash = (hash + Hue.GetHashCode()) * 23;
			hash = (hash + Lightness.GetHashCode()) * 23;
			hash = (hash + Saturation.GetHashCode());
			return hash;
		}

		public static implicit operator RgbColor(HslColor rhs)
		{
			return rhs.ToRGB();
		}

		public static explicit operator HslColor(System.Drawing.Color color)
		{
			return new HslColor(color);
		}

		/// <summary>
		/// Lets a string be assigned directly, and throws InvalidCastException when no parser
		/// accepts the text.
		/// </summary>
		public static implicit operator HslColor(string rhs)
		{
			if (TryParse(rhs, out var color))
			{
				return color;
			}

			throw new InvalidCastException();
		}

		public static HslColor Parse(string text, ColorBase fallback = null)
		{
			// The ParseInternal result goes through ToRGB and is then cast back to HslColor.
			return (HslColor)ParseInternal(text, fallback).ToRGB();
		}

		public static bool TryParse(string text, out HslColor result)
		{
			// Because || short-circuits, the first parser that succeeds sets result and the rest
			// are not called. A parser that fails leaves result null.
			if (TryParseRGB32(text, out result)
				|| TryParseRGB16(text, out result)
				|| TryParseRGBA(text, out result)
				|| TryParseRGB(text, out result)
				|| TryParseHTML(text, out result)
				|| TryParseHSLA(text, out result)
				|| TryParseHSL(text, out result)
				|| TryParseKnownColor(text, out result))
			{
				return true;
			}

			return false;
		}

		private static bool TryParseKnownColor(string text, out HslColor result)
		{
			// GetColorByName returning null is taken to mean the name is unknown.
			result = HtmlColors.GetColorByName(text);
			return result != null;
		}

		private static bool TryParseHSL(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			bool success;

			Match match = hslRegEx.Match(text);

			float hue = 0f;
			float saturation = 0f;
			float lightness = 0f;

			success = match.Success && match.Groups.Count == 4;

			if (success)
			{
				success = Single.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hue);
			}

			if (success)
			{
				success = Single.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out saturation);
			}

			if (success)
			{
				success = Single.TryParse(match.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lightness);
			}

			if (!success)
			{
				return false;
			}

			// Saturation and lightness are written as percentages, so "50" gives 0.5. Hue is
			// stored as parsed, without wrapping.
			result = new HslColor(hue, saturation / 100f, lightness / 100f, 255);

			return true;
		}

		private static bool TryParseHSLA(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			bool success;

			Match match = hslaRegEx.Match(text);

			float hue = 0f;
			float saturation = 0f;
			float lightness = 0f;
			float alpha = 1f;

			success = match.Success && match.Groups.Count == 5;

			if (success)
			{
				success = Single.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hue);
			}

			if (success)
			{
				success = Single.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out saturation);
			}

			if (success)
			{
				success = Single.TryParse(match.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lightness);
			}

			if (success)
			{
				success = Single.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);
			}

			if (!success)
			{
				return false;
			}

			// Alpha is a fraction that is scaled and truncated, so 0.5 gives 127.
			result = new HslColor(hue, saturation / 100f, lightness / 100f, (byte)(alpha * 255));

			return true;
		}

		/// <summary>
		/// Reads three two-digit hex groups matched by rgb6RegEx, with alpha fixed at 255.
		/// </summary>
		private static bool TryParseRGB16(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			bool success;

			Match match = rgb6RegEx.Match(text);

			byte red = 0;
			byte green = 0;
			byte blue = 0;

			success = match.Success && match.Groups.Count == 4;

			if (success)
			{
				success = Byte.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);
			}

			if (!success)
			{
				return false;
			}

			result = new RgbColor(red, green, blue, 255).ToHSL();

			return true;
		}

		/// <summary>
		/// Reads four hex groups matched by rgb8RegEx, and the fourth group becomes alpha.
		/// </summary>
		private static bool TryParseRGB32(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			bool success;

			Match match = rgb8RegEx.Match(text);

			byte red = 0;
			byte green = 0;
			byte blue = 0;
			byte alpha = 0;

			success = match.Success && match.Groups.Count == 5;

			if (success)
			{
				success = Byte.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[4].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out alpha);
			}

			if (!success)
			{
				return false;
			}

			result = new RgbColor(red, green, blue, alpha).ToHSL();

			return true;
		}

		private static bool TryParseHTML(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			Match match = rgb3RegEx.Match(text);

			byte red = 0;
			byte green = 0;
			byte blue = 0;

			bool success = match.Success && match.Groups.Count == 4;

			if (success)
			{
				// Each single hex digit is doubled before parsing, so "a" becomes "aa", which is
				// 170.
				success = Byte.TryParse(match.Groups[1].Value + match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[2].Value + match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[3].Value + match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);
			}

			if (!success)
			{
				return false;
			}

			result = new RgbColor(red, green, blue, 255).ToHSL();

			return true;
		}

		private static bool TryParseRGB(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			bool success;

			Match match = rgbRegEx.Match(text);

			byte red = 0;
			byte green = 0;
			byte blue = 0;

			success = match.Success && match.Groups.Count == 4;

			if (success)
			{
				// Decimal channels: a value above 255 fails Byte.TryParse, and then the whole
				// parse fails. This overload uses no explicit culture.
				success = Byte.TryParse(match.Groups[1].Value, out red);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[2].Value, out green);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[3].Value, out blue);
			}

			if (!success)
			{
				return false;
			}

			result = new RgbColor(red, green, blue, 255).ToHSL();

			return true;
		}

		private static bool TryParseRGBA(string text, out HslColor result)
		{
			result = null;

			if (String.IsNullOrEmpty(text))
			{
				return false;
			}

			bool success;

			Match match = rgbaRegEx.Match(text);

			byte red = 0;
			byte green = 0;
			byte blue = 0;

			float alpha = 1f;

			success = match.Success && match.Groups.Count == 5;

			if (success)
			{
				success = Byte.TryParse(match.Groups[1].Value, out red);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[2].Value, out green);
			}

			if (success)
			{
				success = Byte.TryParse(match.Groups[3].Value, out blue);
			}

			if (success)
			{
				// Only the alpha group is parsed as a float with the invariant culture. It is then
				// scaled by 255 and truncated, like in TryParseHSLA.
				success = Single.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);
			}

			if (!success)
			{
				return false;
			}

			result = new RgbColor(red, green, blue, (byte)(alpha * 255f)).ToHSL();

			return true;
		}

		private byte RgbComponent(float n, ref RgbComponentContext context)
		{
			// k is the channel offset plus hue in 30-degree steps, taken modulo 12. For hue 240
			// and n 0, k = 8.
			var k = (n + Hue / 30f) % 12f;

			// The clamp term is min(k-3, 9-k, 1), held at -1 or above. It is -1 near k 0 or 12,
			// which pushes the channel up by a, and 1 for k between 4 and 8, which pulls it down
			// by a. The result is rounded to the nearest byte.
			return (byte)Math.Round((Lightness - context.a * Math.Max(Math.Min(k - 3f, Math.Min(9f - k, 1f)), -1f)) * 255f);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		private struct RgbComponentContext
		{
			public HslColor hslColor;
			public float a;
		}

		/// <summary>
		/// Plain linear interpolation: value 0 gives a, value 1 gives b. Values outside [0,1]
		/// extrapolate.
		/// </summary>
		internal static float Lerp(float a, float b, float value)
		{
			return a + value * (b - a);
		}
	}
}
