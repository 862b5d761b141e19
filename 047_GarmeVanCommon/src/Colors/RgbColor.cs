/*
 * Represents an RGB color with 8 bits per channel plus alpha, and converts it to and from
 * HslColor, System.Drawing.Color and text. Parsing always goes through HslColor: TryParse and the
 * string conversion parse as HSL and convert back with ToRGB, so this type accepts whatever text
 * HslColor.TryParse accepts. ToHSL computes hue, saturation and lightness from the byte channels,
 * and Equals compares any ColorBase by converting it to RGB first.
 */
namespace GarmeVan.Common.Colors
{
    using System;

    public partial class RgbColor : ColorBase
    {
        #region fields
        public readonly byte Blue;

		public readonly byte Green;

		public readonly byte Red;
        #endregion

        #region constructors
        public RgbColor(
			byte red,
			byte green,
			byte blue,
			byte alpha = 255) : base(alpha)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }
        #endregion

        #region methods
        public static implicit operator HslColor(RgbColor rhs)
        {
            return rhs.ToHSL();
        }

        public static explicit operator RgbColor(System.Drawing.Color color)
        {
            return new RgbColor(color);
        }

        /// <summary>
        /// Throws InvalidCastException when the text does not parse, instead of returning null.
        /// </summary>
        public static implicit operator RgbColor(string rhs)
        {
            if (TryParse(rhs, out RgbColor color))
            {
                return color;
            }

            throw new InvalidCastException();
        }

        public override RgbColor ToRGB()
        {
            return this;
        }

        /// <summary>
        /// Scales the channels to 0..1, takes the max v and the min m, sets lightness to their
        /// mean, and takes hue from whichever channel is the max. Example: (255, 0, 128) gives v=1,
        /// m=0, l=0.5 and hue 60*((0-0.502)%6) = -30.1, which wraps to 329.9; saturation is
        /// (1-0.5)/0.5 = 1.
        /// </summary>
        public override HslColor ToHSL()
        {
            float
                r = this.Red / 255.0f,
                g = this.Green / 255.0f,
                b = this.Blue / 255.0f,
                v,
                m,
                vm,
                h = 0.0f,
                l,
                s = 0.0f;

            v = Math.Max(r, Math.Max(g, b));
            m = Math.Min(r, Math.Min(g, b));

            l = (m + v) / 2.0f;

            // For a grey color the max equals the min, so hue and saturation stay 0 and the zero
            // vm is never used as a divisor.
            if (v == m)
            {
                h = s = 0.0f;
            }
            else
            {
                vm = v - m;

                if (v == r)
                {
                    h = (60.0f * ((0.0f + (g - b) / vm) % 6.0f));
                }
                else if (v == g)
                {
                    h = (60.0f * (2.0f + (b - r) / vm));
                }
                else if (v == b)
                {
                    h = (60.0f * (4.0f + (r - g) / vm));
                }

                // At lightness 0 or 1, Math.Min(l, 1-l) is zero, so saturation stays 0 rather than
                // dividing by zero.
                if (l != 0.0 && l != 1)
                {
                    s = (v - l) / Math.Min(l, 1.0f - l);
                }
            }

            // C# float % keeps the sign of the dividend, so the red branch can produce a negative
            // hue, which is shifted into 0..360 here.
            if (h < 0.0f)
            {
                h += 360.0f;
            }

            return new HslColor(h, s, l, this.Alpha);
        }

        public override bool Equals(ColorBase other)
        {
            if (base.Equals(other))
            {
                var rhs = other.ToRGB();
                return this.Red == rhs.Red
                    && this.Green == rhs.Green
                    && this.Blue == rhs.Blue;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (((base.GetHashCode() * 397) ^ this.Red) * 397 ^ this.Green) * 397 ^ this.Blue;
        }

        public static RgbColor Parse(
			string text,
			ColorBase fallback = null)
		{
			return ParseInternal(text, fallback).ToRGB();
		}

		public static bool TryParse(
			string text,
			out RgbColor result)
		{
			result = null;

            if (HslColor.TryParse(text, out HslColor color))
			{
				result = color.ToRGB();
				return true;
			}

			return false;
		}
        #endregion
    }
}
