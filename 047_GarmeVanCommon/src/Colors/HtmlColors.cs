/*
 * Converts between color names and HslColor values in both directions. Each name has a public
 * static HslColor field built from a "#RRGGBB" string through an implicit string-to-HslColor
 * conversion; Transparent is the exception and wraps System.Drawing.Color.Transparent instead.
 * ToHtmlColorName goes from a color to a name: it renders the color with ToCssHex and matches that
 * text against fixed hex labels. GetColorByName goes from a name to a color: it lower-cases the
 * name and compares it against fixed lowercase spellings, returning the matching shared field. The
 * fields, the switch and the name checks are three separate tables, so a new color must be added
 * to all three to be found both ways.
 */
namespace GarmeVan.Common.Colors
{
    /// <summary>
    /// HTML colors
    /// </summary>
    public class HtmlColors
    {
        /// <summary>
        /// Color: Transparent
        /// </summary>
        public static HslColor Transparent = new HslColor(System.Drawing.Color.Transparent);

        /// <summary>
        /// Color: MediumVioletRed
        /// </summary>
        public static HslColor MediumVioletRed = "#C71585";

        /// <summary>
        /// Color: DeepPink
        /// </summary>
        public static HslColor DeepPink = "#FF1493";

        /// <summary>
        /// Color: PaleVioletRed
        /// </summary>
        public static HslColor PaleVioletRed = "#DB7093";

        /// <summary>
        /// Color: HotPink
        /// </summary>
        public static HslColor HotPink = "#FF69B4";

        /// <summary>
        /// Color: LightPink
        /// </summary>
        public static HslColor LightPink = "#FFB6C1";

        /// <summary>
        /// Color: Pink
        /// </summary>
        public static HslColor Pink = "#FFC0CB";

        /// <summary>
        /// Color: DarkRed
        /// </summary>
        public static HslColor DarkRed = "#8B0000";

        /// <summary>
        /// Color: Red
        /// </summary>
        public static HslColor Red = "#FF0000";

        /// <summary>
        /// Color: Firebrick
        /// </summary>
        public static HslColor Firebrick = "#B22222";

        /// <summary>
        /// Color: Crimson
        /// </summary>
        public static HslColor Crimson = "#DC143C";

        /// <summary>
        /// Color: IndianRed
        /// </summary>
        public static HslColor IndianRed = "#CD5C5C";

        /// <summary>
        /// Color: LightCoral
        /// </summary>
        public static HslColor LightCoral = "#F08080";

        /// <summary>
        /// Color: Salmon
        /// </summary>
        public static HslColor Salmon = "#FA8072";

        /// <summary>
        /// Color: DarkSalmon
        /// </summary>
        public static HslColor DarkSalmon = "#E9967A";

        /// <summary>
        /// Color: LightSalmon
        /// </summary>
        public static HslColor LightSalmon = "#FFA07A";

        /// <summary>
        /// Color: OrangeRed
        /// </summary>
        public static HslColor OrangeRed = "#FF4500";

        /// <summary>
        /// Color: Tomato
        /// </summary>
        public static HslColor Tomato = "#FF6347";

        /// <summary>
        /// Color: DarkOrange
        /// </summary>
        public static HslColor DarkOrange = "#FF8C00";

        /// <summary>
        /// Color: Coral
        /// </summary>
        public static HslColor Coral = "#FF7F50";

        /// <summary>
        /// Color: Orange
        /// </summary>
        public static HslColor Orange = "#FFA500";

        /// <summary>
        /// Color: DarkKhaki
        /// </summary>
        public static HslColor DarkKhaki = "#BDB76B";

        /// <summary>
        /// Color: Gold
        /// </summary>
        public static HslColor Gold = "#FFD700";

        /// <summary>
        /// Color: Khaki
        /// </summary>
        public static HslColor Khaki = "#F0E68C";

        /// <summary>
        /// Color: PeachPuff
        /// </summary>
        public static HslColor PeachPuff = "#FFDAB9";

        /// <summary>
        /// Color: Yellow
        /// </summary>
        public static HslColor Yellow = "#FFFF00";

        /// <summary>
        /// Color: PaleGoldenrod
        /// </summary>
        public static HslColor PaleGoldenrod = "#EEE8AA";

        /// <summary>
        /// Color: Moccasin
        /// </summary>
        public static HslColor Moccasin = "#FFE4B5";

        /// <summary>
        /// Color: PapayaWhip
        /// </summary>
        public static HslColor PapayaWhip = "#FFEFD5";

        /// <summary>
        /// Color: LightGoldenrodYellow
        /// </summary>
        public static HslColor LightGoldenrodYellow = "#FAFAD2";

        /// <summary>
        /// Color: LemonChiffon
        /// </summary>
        public static HslColor LemonChiffon = "#FFFACD";

        /// <summary>
        /// Color: LightYellow
        /// </summary>
        public static HslColor LightYellow = "#FFFFE0";

        /// <summary>
        /// Color: Maroon
        /// </summary>
        public static HslColor Maroon = "#800000";

        /// <summary>
        /// Color: Brown
        /// </summary>
        public static HslColor Brown = "#A52A2A";

        /// <summary>
        /// Color: SaddleBrown
        /// </summary>
        public static HslColor SaddleBrown = "#8B4513";

        /// <summary>
        /// Color: Sienna
        /// </summary>
        public static HslColor Sienna = "#A0522D";

        /// <summary>
        /// Color: Chocolate
        /// </summary>
        public static HslColor Chocolate = "#D2691E";

        /// <summary>
        /// Color: DarkGoldenrod
        /// </summary>
        public static HslColor DarkGoldenrod = "#B8860B";

        /// <summary>
        /// Color: Peru
        /// </summary>
        public static HslColor Peru = "#CD853F";

        /// <summary>
        /// Color: RosyBrown
        /// </summary>
        public static HslColor RosyBrown = "#BC8F8F";

        /// <summary>
        /// Color: Goldenrod
        /// </summary>
        public static HslColor Goldenrod = "#DAA520";

        /// <summary>
        /// Color: SandyBrown
        /// </summary>
        public static HslColor SandyBrown = "#F4A460";

        /// <summary>
        /// Color: Tan
        /// </summary>
        public static HslColor Tan = "#D2B48C";

        /// <summary>
        /// Color: Burlywood
        /// </summary>
        public static HslColor Burlywood = "#DEB887";

        /// <summary>
        /// Color: Wheat
        /// </summary>
        public static HslColor Wheat = "#F5DEB3";

        /// <summary>
        /// Color: NavajoWhite
        /// </summary>
        public static HslColor NavajoWhite = "#FFDEAD";

        /// <summary>
        /// Color: Bisque
        /// </summary>
        public static HslColor Bisque = "#FFE4C4";

        /// <summary>
        /// Color: BlanchedAlmond
        /// </summary>
        public static HslColor BlanchedAlmond = "#FFEBCD";

        /// <summary>
        /// Color: Cornsilk
        /// </summary>
        public static HslColor Cornsilk = "#FFF8DC";

        /// <summary>
        /// Color: DarkGreen
        /// </summary>
        public static HslColor DarkGreen = "#006400";

        /// <summary>
        /// Color: Green
        /// </summary>
        public static HslColor Green = "#008000";

        /// <summary>
        /// Color: DarkOliveGreen
        /// </summary>
        public static HslColor DarkOliveGreen = "#556B2F";

        /// <summary>
        /// Color: ForestGreen
        /// </summary>
        public static HslColor ForestGreen = "#228B22";

        /// <summary>
        /// Color: SeaGreen
        /// </summary>
        public static HslColor SeaGreen = "#2E8B57";

        /// <summary>
        /// Color: Olive
        /// </summary>
        public static HslColor Olive = "#808000";

        /// <summary>
        /// Color: OliveDrab
        /// </summary>
        public static HslColor OliveDrab = "#6B8E23";

        /// <summary>
        /// Color: MediumSeaGreen
        /// </summary>
        public static HslColor MediumSeaGreen = "#3CB371";

        /// <summary>
        /// Color: LimeGreen
        /// </summary>
        public static HslColor LimeGreen = "#32CD32";

        /// <summary>
        /// Color: Lime
        /// </summary>
        public static HslColor Lime = "#00FF00";

        /// <summary>
        /// Color: SpringGreen
        /// </summary>
        public static HslColor SpringGreen = "#00FF7F";

        /// <summary>
        /// Color: MediumSpringGreen
        /// </summary>
        public static HslColor MediumSpringGreen = "#00FA9A";

        /// <summary>
        /// Color: DarkSeaGreen
        /// </summary>
        public static HslColor DarkSeaGreen = "#8FBC8F";

        /// <summary>
        /// Color: MediumAquamarine
        /// </summary>
        public static HslColor MediumAquamarine = "#66CDAA";

        /// <summary>
        /// Color: YellowGreen
        /// </summary>
        public static HslColor YellowGreen = "#9ACD32";

        /// <summary>
        /// Color: LawnGreen
        /// </summary>
        public static HslColor LawnGreen = "#7CFC00";

        /// <summary>
        /// Color: Chartreuse
        /// </summary>
        public static HslColor Chartreuse = "#7FFF00";

        /// <summary>
        /// Color: LightGreen
        /// </summary>
        public static HslColor LightGreen = "#90EE90";

        /// <summary>
        /// Color: GreenYellow
        /// </summary>
        public static HslColor GreenYellow = "#ADFF2F";

        /// <summary>
        /// Color: PaleGreen
        /// </summary>
        public static HslColor PaleGreen = "#98FB98";

        /// <summary>
        /// Color: Teal
        /// </summary>
        public static HslColor Teal = "#008080";

        /// <summary>
        /// Color: DarkCyan
        /// </summary>
        public static HslColor DarkCyan = "#008B8B";

        /// <summary>
        /// Color: LightSeaGreen
        /// </summary>
        public static HslColor LightSeaGreen = "#20B2AA";

        /// <summary>
        /// Color: CadetBlue
        /// </summary>
        public static HslColor CadetBlue = "#5F9EA0";

        /// <summary>
        /// Color: DarkTurquoise
        /// </summary>
        public static HslColor DarkTurquoise = "#00CED1";

        /// <summary>
        /// Color: MediumTurquoise
        /// </summary>
        public static HslColor MediumTurquoise = "#48D1CC";

        /// <summary>
        /// Color: Turquoise
        /// </summary>
        public static HslColor Turquoise = "#40E0D0";

        /// <summary>
        /// Color: Aqua
        /// </summary>
        public static HslColor Aqua = "#00FFFF";

        /// <summary>
        /// Color: Cyan
        /// </summary>
        public static HslColor Cyan = "#00FFFF";

        /// <summary>
        /// Color: Aquamarine
        /// </summary>
        public static HslColor Aquamarine = "#7FFFD4";

        /// <summary>
        /// Color: PaleTurquoise
        /// </summary>
        public static HslColor PaleTurquoise = "#AFEEEE";

        /// <summary>
        /// Color: LightCyan
        /// </summary>
        public static HslColor LightCyan = "#E0FFFF";

        /// <summary>
        /// Color: Navy
        /// </summary>
        public static HslColor Navy = "#000080";

        /// <summary>
        /// Color: DarkBlue
        /// </summary>
        public static HslColor DarkBlue = "#00008B";

        /// <summary>
        /// Color: MediumBlue
        /// </summary>
        public static HslColor MediumBlue = "#0000CD";

        /// <summary>
        /// Color: Blue
        /// </summary>
        public static HslColor Blue = "#0000FF";

        /// <summary>
        /// Color: MidnightBlue
        /// </summary>
        public static HslColor MidnightBlue = "#191970";

        /// <summary>
        /// Color: RoyalBlue
        /// </summary>
        public static HslColor RoyalBlue = "#4169E1";

        /// <summary>
        /// Color: SteelBlue
        /// </summary>
        public static HslColor SteelBlue = "#4682B4";

        /// <summary>
        /// Color: DodgerBlue
        /// </summary>
        public static HslColor DodgerBlue = "#1E90FF";

        /// <summary>
        /// Color: DeepSkyBlue
        /// </summary>
        public static HslColor DeepSkyBlue = "#00BFFF";

        /// <summary>
        /// Color: CornflowerBlue
        /// </summary>
        public static HslColor CornflowerBlue = "#6495ED";

        /// <summary>
        /// Color: SkyBlue
        /// </summary>
        public static HslColor SkyBlue = "#87CEEB";

        /// <summary>
        /// Color: LightSkyBlue
        /// </summary>
        public static HslColor LightSkyBlue = "#87CEFA";

        /// <summary>
        /// Color: LightSteelBlue
        /// </summary>
        public static HslColor LightSteelBlue = "#B0C4DE";

        /// <summary>
        /// Color: LightBlue
        /// </summary>
        public static HslColor LightBlue = "#ADD8E6";

        /// <summary>
        /// Color: PowderBlue
        /// </summary>
        public static HslColor PowderBlue = "#B0E0E6";

        /// <summary>
        /// Color: Indigo
        /// </summary>
        public static HslColor Indigo = "#4B0082";

        /// <summary>
        /// Color: Purple
        /// </summary>
        public static HslColor Purple = "#800080";

        /// <summary>
        /// Color: DarkMagenta
        /// </summary>
        public static HslColor DarkMagenta = "#8B008B";

        /// <summary>
        /// Color: DarkViolet
        /// </summary>
        public static HslColor DarkViolet = "#9400D3";

        /// <summary>
        /// Color: DarkSlateBlue
        /// </summary>
        public static HslColor DarkSlateBlue = "#483D8B";

        /// <summary>
        /// Color: BlueViolet
        /// </summary>
        public static HslColor BlueViolet = "#8A2BE2";

        /// <summary>
        /// Color: DarkOrchid
        /// </summary>
        public static HslColor DarkOrchid = "#9932CC";

        /// <summary>
        /// Color: Fuchsia
        /// </summary>
        public static HslColor Fuchsia = "#FF00FF";

        /// <summary>
        /// Color: Magenta
        /// </summary>
        public static HslColor Magenta = "#FF00FF";

        /// <summary>
        /// Color: SlateBlue
        /// </summary>
        public static HslColor SlateBlue = "#6A5ACD";

        /// <summary>
        /// Color: MediumSlateBlue
        /// </summary>
        public static HslColor MediumSlateBlue = "#7B68EE";

        /// <summary>
        /// Color: MediumOrchid
        /// </summary>
        public static HslColor MediumOrchid = "#BA55D3";

        /// <summary>
        /// Color: MediumPurple
        /// </summary>
        public static HslColor MediumPurple = "#9370DB";

        /// <summary>
        /// Color: Orchid
        /// </summary>
        public static HslColor Orchid = "#DA70D6";

        /// <summary>
        /// Color: Violet
        /// </summary>
        public static HslColor Violet = "#EE82EE";

        /// <summary>
        /// Color: Plum
        /// </summary>
        public static HslColor Plum = "#DDA0DD";

        /// <summary>
        /// Color: Thistle
        /// </summary>
        public static HslColor Thistle = "#D8BFD8";

        /// <summary>
        /// Color: Lavender
        /// </summary>
        public static HslColor Lavender = "#E6E6FA";

        /// <summary>
        /// Color: MistyRose
        /// </summary>
        public static HslColor MistyRose = "#FFE4E1";

        /// <summary>
        /// Color: AntiqueWhite
        /// </summary>
        public static HslColor AntiqueWhite = "#FAEBD7";

        /// <summary>
        /// Color: Linen
        /// </summary>
        public static HslColor Linen = "#FAF0E6";

        /// <summary>
        /// Color: Beige
        /// </summary>
        public static HslColor Beige = "#F5F5DC";

        /// <summary>
        /// Color: WhiteSmoke
        /// </summary>
        public static HslColor WhiteSmoke = "#F5F5F5";

        /// <summary>
        /// Color: LavenderBlush
        /// </summary>
        public static HslColor LavenderBlush = "#FFF0F5";

        /// <summary>
        /// Color: OldLace
        /// </summary>
        public static HslColor OldLace = "#FDF5E6";

        /// <summary>
        /// Color: AliceBlue
        /// </summary>
        public static HslColor AliceBlue = "#F0F8FF";

        /// <summary>
        /// Color: Seashell
        /// </summary>
        public static HslColor Seashell = "#FFF5EE";

        /// <summary>
        /// Color: GhostWhite
        /// </summary>
        public static HslColor GhostWhite = "#F8F8FF";

        /// <summary>
        /// Color: Honeydew
        /// </summary>
        public static HslColor Honeydew = "#F0FFF0";

        /// <summary>
        /// Color: FloralWhite
        /// </summary>
        public static HslColor FloralWhite = "#FFFAF0";

        /// <summary>
        /// Color: Azure
        /// </summary>
        public static HslColor Azure = "#F0FFFF";

        /// <summary>
        /// Color: MintCream
        /// </summary>
        public static HslColor MintCream = "#F5FFFA";

        /// <summary>
        /// Color: Snow
        /// </summary>
        public static HslColor Snow = "#FFFAFA";

        /// <summary>
        /// Color: Ivory
        /// </summary>
        public static HslColor Ivory = "#FFFFF0";

        /// <summary>
        /// Color: White
        /// </summary>
        public static HslColor White = "#FFFFFF";

        /// <summary>
        /// Color: Black
        /// </summary>
        public static HslColor Black = "#000000";

        /// <summary>
        /// Color: DarkSlateGray
        /// </summary>
        public static HslColor DarkSlateGray = "#2F4F4F";

        /// <summary>
        /// Color: DimGray
        /// </summary>
        public static HslColor DimGray = "#696969";

        /// <summary>
        /// Color: SlateGray
        /// </summary>
        public static HslColor SlateGray = "#708090";

        /// <summary>
        /// Color: Gray
        /// </summary>
        public static HslColor Gray = "#808080";

        /// <summary>
        /// Color: LightSlateGray
        /// </summary>
        public static HslColor LightSlateGray = "#778899";

        /// <summary>
        /// Color: DarkGray
        /// </summary>
        public static HslColor DarkGray = "#A9A9A9";

        /// <summary>
        /// Color: Silver
        /// </summary>
        public static HslColor Silver = "#C0C0C0";

        /// <summary>
        /// Color: LightGray
        /// </summary>
        public static HslColor LightGray = "#D3D3D3";

        /// <summary>
        /// Color: Gainsboro
        /// </summary>
        public static HslColor Gainsboro = "#DCDCDC";

        /// <summary>
        /// To the HTML color name.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static string ToHtmlColorName(ColorBase color)
        {
            // A null color has no hex to match, so it is treated like an unknown color and gives
            // null. A caller therefore cannot tell "no color passed" from "color has no name" by
            // the result alone.
            if (color == null)
                return null;

            // The color is rendered to hex once and the same string is used for the Transparent
            // test and the switch below. Matching is by exact string, so a color is only named if
            // ToCssHex returns text identical to one of the labels, including the leading "#" and
            // the upper-case letters. For example, a color rendered as "#FF0000" is named "Red",
            // but the same color rendered as "#ff0000" would fall through to null.
            string cssHex = color.ToCssHex();

            // Transparent has no literal hex label, so it is compared against whatever
            // Transparent.ToCssHex() produces at call time. The comparison reads the current value
            // of the public static field on every call. Because this test runs before the switch,
            // any color whose hex equals Transparent's hex is named "Transparent", even if the
            // same text also appears as a case label below.
            if (cssHex == Transparent.ToCssHex()) return "Transparent";

            // A string switch compares ordinally and case-sensitively, and C# allows each label
            // only once. For that reason colors that share a hex value can only have one name
            // here. "#00FFFF" yields "Cyan", so Aqua is never returned. "#FF00FF" yields
            // "Fuchsia", so Magenta is never returned. A round trip such as GetColorByName("aqua")
            // followed by ToHtmlColorName can therefore come back with a different name than the
            // one that went in.
            switch (cssHex)
            {
                // The labels follow the same order as the field declarations above, grouped into
                // pinks and reds first. Keeping that order makes it easier to check that each
                // field's hex has a matching label. Any label edited here must agree exactly with
                // its field's string, or the name is lost for that color.
                case "#C71585": return "MediumVioletRed";
                case "#FF1493": return "DeepPink";
                case "#DB7093": return "PaleVioletRed";
                case "#FF69B4": return "HotPink";
                case "#FFB6C1": return "LightPink";
                case "#FFC0CB": return "Pink";
                case "#8B0000": return "DarkRed";
                case "#FF0000": return "Red";
                case "#B22222": return "Firebrick";
                case "#DC143C": return "Crimson";
                case "#CD5C5C": return "IndianRed";
                case "#F08080": return "LightCoral";
                case "#FA8072": return "Salmon";
                case "#E9967A": return "DarkSalmon";
                case "#FFA07A": return "LightSalmon";
                case "#FF4500": return "OrangeRed";
                case "#FF6347": return "Tomato";
                case "#FF8C00": return "DarkOrange";
                case "#FF7F50": return "Coral";
                case "#FFA500": return "Orange";
                // Yellows and khakis. Colors with the same hex as one of these but a different
                // alpha or rounding would not match, because only the exact rendered text is
                // compared.
                case "#BDB76B": return "DarkKhaki";
                case "#FFD700": return "Gold";
                case "#F0E68C": return "Khaki";
                case "#FFDAB9": return "PeachPuff";
                case "#FFFF00": return "Yellow";
                case "#EEE8AA": return "PaleGoldenrod";
                case "#FFE4B5": return "Moccasin";
                case "#FFEFD5": return "PapayaWhip";
                case "#FAFAD2": return "LightGoldenrodYellow";
                case "#FFFACD": return "LemonChiffon";
                case "#FFFFE0": return "LightYellow";
                // Browns and tans. Several of these are close in value, but each label must match
                // the full six-digit hex exactly, so near misses return null rather than the
                // nearest name.
                case "#800000": return "Maroon";
                case "#A52A2A": return "Brown";
                case "#8B4513": return "SaddleBrown";
                case "#A0522D": return "Sienna";
                case "#D2691E": return "Chocolate";
                case "#B8860B": return "DarkGoldenrod";
                case "#CD853F": return "Peru";
                case "#BC8F8F": return "RosyBrown";
                case "#DAA520": return "Goldenrod";
                case "#F4A460": return "SandyBrown";
                case "#D2B48C": return "Tan";
                case "#DEB887": return "Burlywood";
                case "#F5DEB3": return "Wheat";
                case "#FFDEAD": return "NavajoWhite";
                case "#FFE4C4": return "Bisque";
                case "#FFEBCD": return "BlanchedAlmond";
                case "#FFF8DC": return "Cornsilk";
                // Greens begin here. A color derived from one of these, for example by adjusting
                // its lightness, is only named again if its rendered hex lands exactly on one of
                // the labels.
                case "#006400": return "DarkGreen";
                case "#008000": return "Green";
                case "#556B2F": return "DarkOliveGreen";
                case "#228B22": return "ForestGreen";
                case "#2E8B57": return "SeaGreen";
                case "#808000": return "Olive";
                case "#6B8E23": return "OliveDrab";
                case "#3CB371": return "MediumSeaGreen";
                case "#32CD32": return "LimeGreen";
                case "#00FF00": return "Lime";
                case "#00FF7F": return "SpringGreen";
                case "#00FA9A": return "MediumSpringGreen";
                case "#8FBC8F": return "DarkSeaGreen";
                case "#66CDAA": return "MediumAquamarine";
                case "#9ACD32": return "YellowGreen";
                case "#7CFC00": return "LawnGreen";
                case "#7FFF00": return "Chartreuse";
                case "#90EE90": return "LightGreen";
                case "#ADFF2F": return "GreenYellow";
                case "#98FB98": return "PaleGreen";
                // Teals and turquoises. These lead into the shared cyan value handled below.
                case "#008080": return "Teal";
                case "#008B8B": return "DarkCyan";
                case "#20B2AA": return "LightSeaGreen";
                case "#5F9EA0": return "CadetBlue";
                case "#00CED1": return "DarkTurquoise";
                case "#48D1CC": return "MediumTurquoise";
                case "#40E0D0": return "Turquoise";
                // This single label stands for both the Aqua and the Cyan fields, whose source
                // strings are the same "#00FFFF". The returned name is "Cyan", so a caller that
                // needs "Aqua" must handle it separately.
                case "#00FFFF": return "Cyan";
                case "#7FFFD4": return "Aquamarine";
                case "#AFEEEE": return "PaleTurquoise";
                case "#E0FFFF": return "LightCyan";
                // Blues, from the darkest navy up to the pale blues. As elsewhere, the returned
                // strings use the same capitalization as the field names, e.g. "DodgerBlue".
                case "#000080": return "Navy";
                case "#00008B": return "DarkBlue";
                case "#0000CD": return "MediumBlue";
                case "#0000FF": return "Blue";
                case "#191970": return "MidnightBlue";
                case "#4169E1": return "RoyalBlue";
                case "#4682B4": return "SteelBlue";
                case "#1E90FF": return "DodgerBlue";
                case "#00BFFF": return "DeepSkyBlue";
                case "#6495ED": return "CornflowerBlue";
                case "#87CEEB": return "SkyBlue";
                case "#87CEFA": return "LightSkyBlue";
                case "#B0C4DE": return "LightSteelBlue";
                case "#ADD8E6": return "LightBlue";
                case "#B0E0E6": return "PowderBlue";
                // Purples and violets.
                case "#4B0082": return "Indigo";
                case "#800080": return "Purple";
                case "#8B008B": return "DarkMagenta";
                case "#9400D3": return "DarkViolet";
                case "#483D8B": return "DarkSlateBlue";
                case "#8A2BE2": return "BlueViolet";
                case "#9932CC": return "DarkOrchid";
                // This single label stands for both the Fuchsia and the Magenta fields, which
                // share "#FF00FF". The returned name is "Fuchsia", so Magenta is never produced by
                // this method.
                case "#FF00FF": return "Fuchsia";
                case "#6A5ACD": return "SlateBlue";
                case "#7B68EE": return "MediumSlateBlue";
                case "#BA55D3": return "MediumOrchid";
                case "#9370DB": return "MediumPurple";
                case "#DA70D6": return "Orchid";
                case "#EE82EE": return "Violet";
                case "#DDA0DD": return "Plum";
                case "#D8BFD8": return "Thistle";
                case "#E6E6FA": return "Lavender";
                // Pale tints near white. Many of these differ from white by only a few units per
                // channel, so exact text matching is what keeps them apart.
                case "#FFE4E1": return "MistyRose";
                case "#FAEBD7": return "AntiqueWhite";
                case "#FAF0E6": return "Linen";
                case "#F5F5DC": return "Beige";
                case "#F5F5F5": return "WhiteSmoke";
                case "#FFF0F5": return "LavenderBlush";
                case "#FDF5E6": return "OldLace";
                case "#F0F8FF": return "AliceBlue";
                case "#FFF5EE": return "Seashell";
                case "#F8F8FF": return "GhostWhite";
                case "#F0FFF0": return "Honeydew";
                case "#FFFAF0": return "FloralWhite";
                case "#F0FFFF": return "Azure";
                case "#F5FFFA": return "MintCream";
                case "#FFFAFA": return "Snow";
                case "#FFFFF0": return "Ivory";
                // Pure white. Any color whose hex renders as "#FFFFFF" gets this name, regardless
                // of how it was built.
                case "#FFFFFF": return "White";
                // Pure black is matched here, but only when Transparent renders to a different
                // hex. The Transparent test above runs first and would claim "#000000" if
                // Transparent.ToCssHex() produced that same text.
                case "#000000": return "Black";
                // Grays, from dark to light. Only the "Gray" spelling is returned; no "Grey" names
                // exist in this table.
                case "#2F4F4F": return "DarkSlateGray";
                case "#696969": return "DimGray";
                case "#708090": return "SlateGray";
                case "#808080": return "Gray";
                case "#778899": return "LightSlateGray";
                case "#A9A9A9": return "DarkGray";
                case "#C0C0C0": return "Silver";
                case "#D3D3D3": return "LightGray";
                // Last label. A new named color needs a label added to this switch as well as a
                // field and a check in GetColorByName, or its name will not come back from this
                // method.
                case "#DCDCDC": return "Gainsboro";
            }

            // Reached for any hex that matched neither Transparent nor a label, for example a
            // color rendered as "#123456". Null here means the color has no name in this table.
            return null;
        }

        /// <summary>
        /// Gets the color by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static HslColor GetColorByName(string name)
        {
            // Null and empty names return null before lower-casing. Lower-casing a null string
            // would throw otherwise. Whitespace is not trimmed, so " red" or "red " also end as
            // null at the bottom of the method.
            if (string.IsNullOrEmpty(name))
                return null;


            //Transform the name to an invariant, lowercase name
            name = name.ToLowerInvariant();

            // Lower-casing with the invariant culture just above makes the lookup case-insensitive
            // and independent of the current culture. "DeepSkyBlue", "DEEPSKYBLUE" and
            // "deepskyblue" all reach the same check. The checks run in sequence and stop at the
            // first equal string. Because each spelling appears only once, the order affects only
            // how many comparisons run, not the result. Transparent is found by name here even
            // though it has no hex label in ToHtmlColorName.
            if (name == "transparent") return Transparent;
            // White and orange are checked first, ahead of the order used by the field list. Every
            // test is full-string equality, not a prefix test, so "orange" cannot capture
            // "orangered" and "white" cannot capture "whitesmoke" or "navajowhite".
            if (name == "white") return White;
            // An exact match is required: "orange" returns Orange, while "Orange Red" with a space
            // lowercases to "orange red", matches nothing and yields null.
            if (name == "orange") return Orange;
            // From here the checks follow the same order as the field declarations, starting with
            // pinks and reds. The method returns the static field object itself, so repeated
            // lookups of a name yield the same instance.
            if (name == "mediumvioletred") return MediumVioletRed;
            if (name == "deeppink") return DeepPink;
            if (name == "palevioletred") return PaleVioletRed;
            if (name == "hotpink") return HotPink;
            if (name == "lightpink") return LightPink;
            if (name == "pink") return Pink;
            if (name == "darkred") return DarkRed;
            // "red" returns the Red field. Names are compared after lower-casing only, so spacing
            // and punctuation variants are not recognized.
            if (name == "red") return Red;
            if (name == "firebrick") return Firebrick;
            if (name == "crimson") return Crimson;
            if (name == "indianred") return IndianRed;
            if (name == "lightcoral") return LightCoral;
            if (name == "salmon") return Salmon;
            if (name == "darksalmon") return DarkSalmon;
            if (name == "lightsalmon") return LightSalmon;
            if (name == "orangered") return OrangeRed;
            if (name == "tomato") return Tomato;
            if (name == "darkorange") return DarkOrange;
            if (name == "coral") return Coral;
            if (name == "darkkhaki") return DarkKhaki;
            if (name == "gold") return Gold;
            if (name == "khaki") return Khaki;
            if (name == "peachpuff") return PeachPuff;
            // Yellows and golds. Only the exact spellings checked here are recognized, e.g.
            // "lightgoldenrodyellow" in one word.
            if (name == "yellow") return Yellow;
            if (name == "palegoldenrod") return PaleGoldenrod;
            if (name == "moccasin") return Moccasin;
            if (name == "papayawhip") return PapayaWhip;
            if (name == "lightgoldenrodyellow") return LightGoldenrodYellow;
            if (name == "lemonchiffon") return LemonChiffon;
            if (name == "lightyellow") return LightYellow;
            // Browns. "burlywood" below returns the field spelled Burlywood, matching the name
            // ToHtmlColorName gives back for the same hex.
            if (name == "maroon") return Maroon;
            if (name == "brown") return Brown;
            if (name == "saddlebrown") return SaddleBrown;
            if (name == "sienna") return Sienna;
            if (name == "chocolate") return Chocolate;
            if (name == "darkgoldenrod") return DarkGoldenrod;
            if (name == "peru") return Peru;
            if (name == "rosybrown") return RosyBrown;
            if (name == "goldenrod") return Goldenrod;
            if (name == "sandybrown") return SandyBrown;
            if (name == "tan") return Tan;
            if (name == "burlywood") return Burlywood;
            if (name == "wheat") return Wheat;
            if (name == "navajowhite") return NavajoWhite;
            if (name == "bisque") return Bisque;
            if (name == "blanchedalmond") return BlanchedAlmond;
            if (name == "cornsilk") return Cornsilk;
            if (name == "darkgreen") return DarkGreen;
            // Greens. "green" returns Green and "lime" returns Lime; these are different fields
            // with different hex strings.
            if (name == "green") return Green;
            if (name == "darkolivegreen") return DarkOliveGreen;
            if (name == "forestgreen") return ForestGreen;
            if (name == "seagreen") return SeaGreen;
            if (name == "olive") return Olive;
            if (name == "olivedrab") return OliveDrab;
            if (name == "mediumseagreen") return MediumSeaGreen;
            if (name == "limegreen") return LimeGreen;
            // "lime" and "limegreen" are separate checks. Equality testing keeps them apart
            // regardless of which one comes first.
            if (name == "lime") return Lime;
            if (name == "springgreen") return SpringGreen;
            if (name == "mediumspringgreen") return MediumSpringGreen;
            if (name == "darkseagreen") return DarkSeaGreen;
            if (name == "mediumaquamarine") return MediumAquamarine;
            if (name == "yellowgreen") return YellowGreen;
            if (name == "lawngreen") return LawnGreen;
            if (name == "chartreuse") return Chartreuse;
            if (name == "lightgreen") return LightGreen;
            if (name == "greenyellow") return GreenYellow;
            if (name == "palegreen") return PaleGreen;
            if (name == "teal") return Teal;
            if (name == "darkcyan") return DarkCyan;
            if (name == "lightseagreen") return LightSeaGreen;
            if (name == "cadetblue") return CadetBlue;
            if (name == "darkturquoise") return DarkTurquoise;
            if (name == "mediumturquoise") return MediumTurquoise;
            if (name == "turquoise") return Turquoise;
            // Aqua and Cyan are separate fields built from the same hex string. Both names resolve
            // here, but ToHtmlColorName maps that hex back only to "Cyan".
            if (name == "aqua") return Aqua;
            // "cyan" returns the Cyan field, not the Aqua field, even though the two share a
            // source string.
            if (name == "cyan") return Cyan;
            if (name == "aquamarine") return Aquamarine;
            if (name == "paleturquoise") return PaleTurquoise;
            if (name == "lightcyan") return LightCyan;
            // Blues. "lightblue", "lightskyblue" and "lightsteelblue" are distinct exact strings,
            // so each resolves to its own field.
            if (name == "navy") return Navy;
            if (name == "darkblue") return DarkBlue;
            if (name == "mediumblue") return MediumBlue;
            if (name == "blue") return Blue;
            if (name == "midnightblue") return MidnightBlue;
            if (name == "royalblue") return RoyalBlue;
            if (name == "steelblue") return SteelBlue;
            if (name == "dodgerblue") return DodgerBlue;
            if (name == "deepskyblue") return DeepSkyBlue;
            if (name == "cornflowerblue") return CornflowerBlue;
            if (name == "skyblue") return SkyBlue;
            if (name == "lightskyblue") return LightSkyBlue;
            if (name == "lightsteelblue") return LightSteelBlue;
            if (name == "lightblue") return LightBlue;
            if (name == "powderblue") return PowderBlue;
            // Purples and violets.
            if (name == "indigo") return Indigo;
            if (name == "purple") return Purple;
            if (name == "darkmagenta") return DarkMagenta;
            if (name == "darkviolet") return DarkViolet;
            if (name == "darkslateblue") return DarkSlateBlue;
            if (name == "blueviolet") return BlueViolet;
            if (name == "darkorchid") return DarkOrchid;
            // Fuchsia and Magenta are the second pair of fields built from one hex value. Both
            // names resolve here, but only "Fuchsia" comes back from ToHtmlColorName.
            if (name == "fuchsia") return Fuchsia;
            // "magenta" returns the Magenta field even though ToHtmlColorName never produces this
            // name.
            if (name == "magenta") return Magenta;
            if (name == "slateblue") return SlateBlue;
            if (name == "mediumslateblue") return MediumSlateBlue;
            if (name == "mediumorchid") return MediumOrchid;
            if (name == "mediumpurple") return MediumPurple;
            if (name == "orchid") return Orchid;
            if (name == "violet") return Violet;
            if (name == "plum") return Plum;
            if (name == "thistle") return Thistle;
            if (name == "lavender") return Lavender;
            // Pale tints near white.
            if (name == "mistyrose") return MistyRose;
            if (name == "antiquewhite") return AntiqueWhite;
            if (name == "linen") return Linen;
            if (name == "beige") return Beige;
            if (name == "whitesmoke") return WhiteSmoke;
            if (name == "lavenderblush") return LavenderBlush;
            if (name == "oldlace") return OldLace;
            if (name == "aliceblue") return AliceBlue;
            if (name == "seashell") return Seashell;
            if (name == "ghostwhite") return GhostWhite;
            if (name == "honeydew") return Honeydew;
            if (name == "floralwhite") return FloralWhite;
            if (name == "azure") return Azure;
            if (name == "mintcream") return MintCream;
            if (name == "snow") return Snow;
            if (name == "ivory") return Ivory;
            // Black is checked near the end, but order does not matter for correctness, since no
            // other spelling equals "black".
            if (name == "black") return Black;
            // Grays. Only the "gray" spellings are checked: "gray" returns Gray, but "grey",
            // "darkgrey" or "lightgrey" match nothing and return null.
            if (name == "darkslategray") return DarkSlateGray;
            if (name == "dimgray") return DimGray;
            if (name == "slategray") return SlateGray;
            if (name == "gray") return Gray;
            if (name == "lightslategray") return LightSlateGray;
            if (name == "darkgray") return DarkGray;
            if (name == "silver") return Silver;
            if (name == "lightgray") return LightGray;
            // Last check. A new field needs a matching lowercase check here, as well as a label in
            // ToHtmlColorName's switch, to be found by name.
            if (name == "gainsboro") return Gainsboro;

            // Reached for any non-empty name that matched none of the spellings above, such as
            // "grey" or "light gray". Callers must handle null for unknown names, since no
            // exception is raised here.
            return null;
        }
    }
}
