/*
 * Builds a UI colour palette from one primary colour plus an optional highlight and an optional
 * foreground colour, and stores each result as a CSS RGB string. GenerateFromPrimaryColor derives
 * three surface layers with hover and press shades, foreground shades for each, input colours and
 * scrollbar colours. It does this by stepping HSL lightness and interpolating between colours. The
 * private helpers pick black or white depending on whether a colour's lightness is above one half.
 * ThemeColorProperty pairs a name with a colour string.
 */
using Newtonsoft.Json;
using GarmeVan.Common.Colors;

namespace GarmeVan.Modules.Contracts.UI
{
    public class Palette
    {
        // value must be CSS RGB string
        public string Highlight;
        /// <summary>
        /// Produced by rotating the highlight's hue by 180.
        /// </summary>
        public string HighlightInverse;
        /// <summary>
        /// Layer1 is the primary itself, Layer0 is the primary shifted 0.15 in lightness, and
        /// Layer2 is Layer0 shifted a further 0.2.
        /// </summary>
        public string Layer0;
        public string Layer0Hover;
        public string Layer0Press;
        public string Layer0Foreground;
        public string Layer0ForegroundHover;
        public string Layer0ForegroundPress;
        public string Layer1;
        public string Layer1Hover;
        public string Layer1Press;
        public string Layer1Foreground;
        public string Layer1ForegroundHover;
        public string Layer1ForegroundPress;
        public string Layer2;
        public string Layer2Hover;
        public string Layer2Press;
        public string Layer2Foreground;
        public string Layer2ForegroundHover;
        public string Layer2ForegroundPress;

        /// <summary>
        /// InputBackground is the black-or-white opposite of the primary and InputText the
        /// black-or-white match, so the two always differ.
        /// </summary>
        public string InputBackground;
        public string InputText;

        public string Scrollbar;
        public string ScrollbarThumb;
        public string ScrollbarThumbHover;
        public string ScrollbarThumbPress;

        /// <summary>
        /// Zero saturation makes these pure black and white at full alpha 255.
        /// </summary>
        static readonly HslColor c_black = new HslColor(0f, 0f, 0f, 255);
        static readonly HslColor c_white = new HslColor(0f, 0f, 1f, 255);

        /// <summary>
        /// A lightness of exactly 0.5 counts as dark, so it gets white as contrast and black as
        /// match.
        /// </summary>
        static bool IsLight(HslColor x) => x.Lightness > 0.5f;

        static HslColor GetContrastColor(HslColor x)
        {
            if (IsLight(x))
                return c_black;

            return c_white;
        }

        /// <summary>
        /// Returns the extreme on the same side as x, the reverse of GetContrastColor.
        /// </summary>
        static HslColor GetMatchingColor(HslColor x)
        {
            if (IsLight(x))
                return c_white;

            return c_black;
        }

        /// <summary>
        /// highlight and foreground may be null, and each null selects a fallback derived from
        /// primary.
        /// </summary>
        public static Palette GenerateFromPrimaryColor(HslColor primary, HslColor highlight, HslColor foreground)
        {
            // With no highlight, uses a hue 120 away from the primary, forced to lightness 0.5 and
            // saturation 1.
            highlight = highlight ?? primary.AddHue(120).SetLightness(0.5f).SetSaturation(1);

            var highlightInverse = highlight.AddHue(180);

            var inputText = GetMatchingColor(primary);
            var inputBackground = GetContrastColor(primary);

            // The track is interpolated from primary toward the input background with factor 0.08.
            var scrollbar = primary.Lerp(inputBackground, 0.08f);
            var scrollbarContrast = GetContrastColor(scrollbar);
            // Hover and press are both taken from the thumb, not chained, so press (0.32) sits
            // furthest toward the contrast colour.
            var scrollbarThumb = scrollbar.Lerp(scrollbarContrast, 0.08f);
            var scrollbarThumbHover = scrollbarThumb.Lerp(scrollbarContrast, 0.08f);
            var scrollbarThumbPress = scrollbarThumb.Lerp(scrollbarContrast, 0.32f);

            // dl separates Layer0 from Layer1, dh separates Layer2 from Layer0, ds1 and ds2 are
            // the hover and press steps, and da2 = 0.52 + 0.05 = 0.57 and da3 = 0.52 + 0.1 = 0.62
            // are the foreground distances.
            float dl = 0.15f;
            float dh = 0.2f;
            float ds1 = 0.05f;
            float ds2 = 0.1f;
            float da1 = 0.52f;
            float da2 = da1 + ds1;
            float da3 = da1 + ds2;
            // Each shift is multiplied by -LightnessSign of the colour being shifted; hover and
            // press both start from the same base.
            var drop1 = primary.AddLightness(-primary.LightnessSign * dl);
            var drop1hover = drop1.AddLightness(-drop1.LightnessSign * ds1);
            var drop1press = drop1.AddLightness(-drop1.LightnessSign * ds2);

            var drop2 = primary;
            var drop2hover = drop2.AddLightness(-drop2.LightnessSign * ds1);
            var drop2press = drop2.AddLightness(-drop2.LightnessSign * ds2);

            // Built from drop1, so when the sign stays the same the total distance from primary is
            // 0.15 + 0.2 = 0.35.
            var drop3 = drop1.AddLightness(-drop1.LightnessSign * dh);
            var drop3hover = drop3.AddLightness(-drop3.LightnessSign * ds1);
            var drop3press = drop3.AddLightness(-drop3.LightnessSign * ds2);

            HslColor drop1foreground, drop1foregroundhover, drop1foregroundpress;
            HslColor drop2foreground, drop2foregroundhover, drop2foregroundpress;
            HslColor drop3foreground, drop3foregroundhover, drop3foregroundpress;
            // With no foreground given, each layer's foreground is its own surface shifted by
            // 0.52, 0.57 or 0.62.
            if (foreground is null)
            {
                drop1foreground = drop1.AddLightness(-drop1.LightnessSign * da1);
                drop1foregroundhover = drop1.AddLightness(-drop1.LightnessSign * da2);
                drop1foregroundpress = drop1.AddLightness(-drop1.LightnessSign * da3);

                drop2foreground = drop2.AddLightness(-drop2.LightnessSign * da1);
                drop2foregroundhover = drop2.AddLightness(-drop2.LightnessSign * da2);
                drop2foregroundpress = drop2.AddLightness(-drop2.LightnessSign * da3);

                drop3foreground = drop3.AddLightness(-drop3.LightnessSign * da1);
                drop3foregroundhover = drop3.AddLightness(-drop3.LightnessSign * da2);
                drop3foregroundpress = drop3.AddLightness(-drop3.LightnessSign * da3);
            }
            else
            {
                // With a foreground, Layer1 uses it unchanged and Layer0 shifts it by dl, while
                // hover and press use +LightnessSign, the opposite sign to the surface steps.
                drop1foreground = foreground.AddLightness(-foreground.LightnessSign * dl);
                drop1foregroundhover = drop1foreground.AddLightness(drop1foreground.LightnessSign * ds1);
                drop1foregroundpress = drop1foreground.AddLightness(drop1foreground.LightnessSign * ds2);

                drop2foreground = foreground;
                drop2foregroundhover = drop2foreground.AddLightness(drop2foreground.LightnessSign * ds1);
                drop2foregroundpress = drop2foreground.AddLightness(drop2foreground.LightnessSign * ds2);

                // Derived from the Layer0 foreground, mirroring how drop3 is derived from drop1.
                drop3foreground = drop1foreground.AddLightness(drop1foreground.LightnessSign * dh);
                drop3foregroundhover = drop3foreground.AddLightness(drop3foreground.LightnessSign * ds1);
                drop3foregroundpress = drop3foreground.AddLightness(drop3foreground.LightnessSign * ds2);
            }

            // drop1, drop2 and drop3 map to Layer0, Layer1 and Layer2.
            return new Palette
            {
                Highlight = highlight.ToCssRGB(),
                HighlightInverse = highlightInverse.ToCssRGB(),

                Layer0 = drop1.ToCssRGB(),
                Layer0Hover = drop1hover.ToCssRGB(),
                Layer0Press = drop1press.ToCssRGB(),
                Layer0Foreground = drop1foreground.ToCssRGB(),
                Layer0ForegroundHover = drop1foregroundhover.ToCssRGB(),
                Layer0ForegroundPress = drop1foregroundpress.ToCssRGB(),

                Layer1 = drop2.ToCssRGB(),
                Layer1Hover = drop2hover.ToCssRGB(),
                Layer1Press = drop2press.ToCssRGB(),
                Layer1Foreground = drop2foreground.ToCssRGB(),
                Layer1ForegroundHover = drop2foregroundhover.ToCssRGB(),
                Layer1ForegroundPress = drop2foregroundpress.ToCssRGB(),

                Layer2 = drop3.ToCssRGB(),
                Layer2Hover = drop3hover.ToCssRGB(),
                Layer2Press = drop3press.ToCssRGB(),
                Layer2Foreground = drop3foreground.ToCssRGB(),
                Layer2ForegroundHover = drop3foregroundhover.ToCssRGB(),
                Layer2ForegroundPress = drop3foregroundpress.ToCssRGB(),

                InputText = inputText.ToCssRGB(),
                InputBackground = inputBackground.ToCssRGB(),

                Scrollbar = scrollbar.ToCssRGB(),
                ScrollbarThumb = scrollbarThumb.ToCssRGB(),
                ScrollbarThumbHover = scrollbarThumbHover.ToCssRGB(),
                ScrollbarThumbPress = scrollbarThumbPress.ToCssRGB(),
            };
        }
    }
    public class ThemeColorProperty
    {
        public string Color;
        public string Name;
        /// <summary>
        /// Joins the two with a colon, e.g. Name "a" and Color "b" give "a:b".
        /// </summary>
        public override string ToString() => Name + ":" + Color;
    }
}
