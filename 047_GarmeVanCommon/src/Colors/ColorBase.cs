/*
 * Defines shared behaviour for color types that keep an alpha byte and can convert themselves to
 * RGB and HSL. Each text form is built from one of those conversions: hex and rgb() come from
 * ToRGB, hsl() comes from ToHSL, and ToString picks among them. Parsing always goes through
 * HslColor.TryParse and then ConvertTo, which returns the requested subtype by reusing or
 * converting the value. Operators bridge to System.Drawing.Color and System.Windows.Media.Color
 * through RgbColor. Equality at this level compares alpha only, and the operators are routed
 * through object.Equals.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;

namespace GarmeVan.Common.Colors;

public abstract class ColorBase : IEquatable<ColorBase>
{
    public readonly byte Alpha;

    public abstract RgbColor ToRGB();

    public abstract HslColor ToHSL();

    protected ColorBase(byte alpha)
    {
        Alpha = alpha;
    }

    /// <summary>
    /// Alpha is added as a fourth byte only when the color is not fully opaque, so opaque red gives
    /// #ff0000 and red at alpha 128 gives #ff000080.
    /// </summary>
    public string ToCssHex()
    {
        RgbColor rgbColor = ToRGB();
        if (rgbColor.Alpha != byte.MaxValue)
        {
            return "#" + rgbColor.Red.ToString("x2") + rgbColor.Green.ToString("x2") + rgbColor.Blue.ToString("x2") + rgbColor.Alpha.ToString("x2");
        }
        return "#" + rgbColor.Red.ToString("x2") + rgbColor.Green.ToString("x2") + rgbColor.Blue.ToString("x2");
    }

    public string ToCssRGB()
    {
        RgbColor rgbColor = ToRGB();
        if (rgbColor.Alpha != byte.MaxValue)
        {
            // Alpha is scaled to 0..1 and printed with the invariant culture so the decimal
            // separator is a dot; alpha 128 prints as about 0.5019608.
            return $"rgba({rgbColor.Red}, {rgbColor.Green}, {rgbColor.Blue}, {(rgbColor.Alpha / 255f).ToString(CultureInfo.InvariantCulture)})";
        }
        return $"rgb({rgbColor.Red}, {rgbColor.Green}, {rgbColor.Blue})";
    }

    public string ToCssHSL()
    {
        HslColor hslColor = ToHSL();
        if (hslColor.Alpha != byte.MaxValue)
        {
            // Saturation and lightness are multiplied by 100 and rounded, with no percent sign
            // added, so 0.5 prints as 50.
            return $"hsla({((float)hslColor.Hue).ToString(CultureInfo.InvariantCulture)}, {Math.Round(hslColor.Saturation * 100f)}, {Math.Round(hslColor.Lightness * 100f)}, {(hslColor.Alpha / 255f).ToString(CultureInfo.InvariantCulture)})";
        }
        return $"hsl({((float)hslColor.Hue).ToString(CultureInfo.InvariantCulture)}, {Math.Round(hslColor.Saturation * 100f)}, {Math.Round(hslColor.Lightness * 100f)})";
    }

    public override string ToString()
    {
        return ToString(useHtmlColorName: true);
    }

    /// <summary>
    /// Translucent colors always use the rgba() form; opaque ones use an HTML color name when
    /// HtmlColors finds one and otherwise fall back to hex.
    /// </summary>
    public string ToString(bool useHtmlColorName)
    {
        if (Alpha != byte.MaxValue)
        {
            return ToCssRGB();
        }
        if (useHtmlColorName)
        {
            string colorName = HtmlColors.ToHtmlColorName(ToHSL());
            if (colorName != null)
            {
                return colorName;
            }
        }
        return ToCssHex();
    }

    public static implicit operator System.Drawing.Color(ColorBase color)
    {
        RgbColor rgbColor = color.ToRGB();
        return System.Drawing.Color.FromArgb(rgbColor.Alpha, rgbColor.Red, rgbColor.Green, rgbColor.Blue);
    }

    public static implicit operator System.Windows.Media.Color(ColorBase color)
    {
        RgbColor rgbColor = color.ToRGB();
        return System.Windows.Media.Color.FromArgb(rgbColor.Alpha, rgbColor.Red, rgbColor.Green, rgbColor.Blue);
    }

    public static explicit operator ColorBase(System.Drawing.Color color)
    {
        return new RgbColor(color.R, color.G, color.B, color.A);
    }

    public static explicit operator ColorBase(System.Windows.Media.Color color)
    {
        return new RgbColor(color.R, color.G, color.B, color.A);
    }

    public static implicit operator ColorBase(string color)
    {
        return new RgbColor((RgbColor)color);
    }

    /// <summary>
    /// Text is only tried as an HslColor; on failure the fallback is returned, or FormatException
    /// is thrown when none was given.
    /// </summary>
    protected static ColorBase ParseInternal(string text, ColorBase fallback = null)
    {
        if (HslColor.TryParse(text, out var result))
        {
            return result;
        }
        if ((object)fallback != null)
        {
            return fallback;
        }
        throw new FormatException();
    }

    public static T Parse<T>(string text, ColorBase fallback = null) where T : ColorBase
    {
        return ConvertTo<T>(ParseInternal(text, fallback));
    }

    /// <summary>
    /// Returns the value unchanged when it already is T and converts it for RgbColor and HslColor.
    /// Otherwise it casts, which throws InvalidCastException for any other subtype the value is
    /// not.
    /// </summary>
    private static T ConvertTo<T>(ColorBase color) where T : ColorBase
    {
        if (color is T typed)
        {
            return typed;
        }
        if (typeof(T) == typeof(RgbColor))
        {
            return (T)(ColorBase)color.ToRGB();
        }
        if (typeof(T) == typeof(HslColor))
        {
            return (T)(ColorBase)color.ToHSL();
        }
        return (T)color;
    }

    public static bool TryParse<T>(string text, out T result) where T : ColorBase
    {
        result = null;
        if (!TryParseInternal(text, out var parsed))
        {
            return false;
        }
        result = ConvertTo<T>(parsed);
        return true;
    }

    public static bool CanParse(string text)
    {
        return TryParseInternal(text, out var _);
    }

    protected static bool TryParseInternal(string text, out ColorBase result)
    {
        if (HslColor.TryParse(text, out var parsed))
        {
            result = parsed;
            return true;
        }
        result = null;
        return false;
    }

    /// <summary>
    /// Casting to object avoids the overloaded == operator, which would route back into Equals.
    /// </summary>
    public virtual bool Equals(ColorBase other)
    {
        if ((object)other == null)
        {
            return false;
        }
        if ((object)this == other)
        {
            return true;
        }
        return Alpha == other.Alpha;
    }

    public override int GetHashCode()
    {
        return Alpha.GetHashCode();
    }

    /// <summary>
    /// obj is typed object, so != here is a reference comparison, and the same instance returns
    /// true before the type test.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (this != obj)
        {
            if (!(obj is ColorBase other))
            {
                return false;
            }
            return Equals(other);
        }
        return true;
    }

    public static bool operator ==(ColorBase left, ColorBase right)
    {
        return object.Equals(left, right);
    }

    public static bool operator !=(ColorBase left, ColorBase right)
    {
        return !object.Equals(left, right);
    }
}
