/*
 * Exposes the colors of window chrome, dialogs, scroll areas and a virtual keyboard as WPF Color
 * values, read from an injected theme each time a property is read. Most properties resolve a key
 * through StringResolver and pass it to the private GetColor. GetColor asks the theme for that
 * key's text, parses it as HSL, converts it to RGB and builds the Color. The title bar button
 * backgrounds are fixed to Transparent. Some press and hover states reuse another property instead
 * of having a key of their own. Nothing is cached, so a changed theme value shows up on the next
 * read.
 */
using System.Windows.Media;
using GarmeVan.Common.Colors;
using GarmeVan.Modules.Contracts.UI;

namespace GarmeVan.Modules.UI
{
    public class ThemeColorMapper : IThemeColorMapper
    {
        /// <summary>
        /// Source of every themed color string; set once by the constructor and never replaced.
        /// There is no null check, so a null theme only fails with a NullReferenceException on the
        /// first GetColor call.
        /// </summary>
        private readonly ITheme _theme;

        public ThemeColorMapper(ITheme theme)
        {
            _theme = theme;
        }

        public Color WindowTextHeadlineColor
        {
            get
            {
                // The key is resolved again from its integer id on every read, and the id alone
                // decides which theme entry this property reads. Changing an id here redirects the
                // property to a different entry.
                return GetColor(StringResolver.GetString(-1889639709));
            }
        }

        public Color WindowTextSubHeadlineColor
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647710));
            }
        }

        public Color WindowTextDescriptionColor
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647739));
            }
        }

        public Color WindowIconColor
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647633));
            }
        }

        public Color WindowBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889639782));
            }
        }

        public Color WindowBorderBrush
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647622));
            }
        }

        public Color WindowBorderBrushFocused
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647649));
            }
        }

        public Color WindowTitleBarBorder
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648604));
            }
        }

        public Color WindowTitleBarBorderFocused
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648640));
            }
        }

        public Color WindowTitleBarBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648540));
            }
        }

        public Color WindowTitleBarBackgroundFocused
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648548));
            }
        }

        public Color WindowTitleBarForeground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648452));
            }
        }

        public Color WindowTitleBarForegroundFocused
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648492));
            }
        }

        public Color WindowTitleBarButtonBackground
        {
            get
            {
                // Not taken from the theme: title bar buttons always have a transparent
                // background, whatever theme is loaded.
                return Colors.Transparent;
            }
        }

        public Color WindowTitleBarButtonBackgroundHover
        {
            get
            {
                // Returns the base button background, so hover stays Transparent as well. Changing
                // the base property also changes the hover and press states.
                return WindowTitleBarButtonBackground;
            }
        }

        public Color WindowTitleBarButtonBackgroundPress
        {
            get
            {
                return WindowTitleBarButtonBackground;
            }
        }

        public Color WindowTitleBarButtonForeground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648396));
            }
        }

        public Color WindowTitleBarButtonForegroundHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648429));
            }
        }

        public Color WindowTitleBarButtonForegroundPress
        {
            get
            {
                // Press has no key of its own and follows the hover foreground, so both states
                // always show the same color.
                return WindowTitleBarButtonForegroundHover;
            }
        }

        public Color DialogButtonBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648384));
            }
        }

        public Color DialogButtonBackgroundHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648288));
            }
        }

        public Color DialogButtonBackgroundPress
        {
            get
            {
                // Press reuses the hover background, so a theme cannot give these two states
                // different colors.
                return DialogButtonBackgroundHover;
            }
        }

        public Color DialogButtonForeground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648290));
            }
        }

        public Color DialogButtonForegroundHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648194));
            }
        }

        public Color DialogButtonForegroundPress
        {
            get
            {
                // Pressed foreground is read through the hover key, the same way as the other
                // press states in this class.
                return DialogButtonForegroundHover;
            }
        }

        public Color DialogButtonBorder
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648236));
            }
        }

        public Color DialogButtonBorderHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648136));
            }
        }

        public Color DialogButtonBorderPress
        {
            get
            {
                // Press border follows the hover border. The focused border below has its own key
                // instead.
                return DialogButtonBorderHover;
            }
        }

        public Color DialogButtonBorderFocused
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889648166));
            }
        }

        public Color DialogScrollboxBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647051));
            }
        }

        public Color DialogScrollboxForeground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647088));
            }
        }

        public Color DialogScrollbarBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646989));
            }
        }

        public Color DialogScrollbarForeground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646930));
            }
        }

        public Color DialogScrollbarForegroundHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646964));
            }
        }

        public Color DialogProgress
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646872));
            }
        }

        public Color VirtualKeyboardBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646857));
            }
        }

        public Color VirtualKeyboardBorder
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646895));
            }
        }

        public Color VirtualKeyboardScrollbarBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646793));
            }
        }

        public Color VirtualKeyboardScrollbarThumb
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646741));
            }
        }

        public Color VirtualKeyboardKeyForeground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646782));
            }
        }

        public Color VirtualKeyboardKeyForegroundSpecial
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646664));
            }
        }

        public Color VirtualKeyboardKeyForegroundHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646610));
            }
        }

        public Color VirtualKeyboardKeyForegroundPressed
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889646654));
            }
        }

        public Color VirtualKeyboardKeyForegroundLocked
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647568));
            }
        }

        public Color VirtualKeyboardKeyBackground
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647515));
            }
        }

        public Color VirtualKeyboardKeyBackgroundHover
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647549));
            }
        }

        public Color VirtualKeyboardKeyBackgroundPressed
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647433));
            }
        }

        public Color VirtualKeyboardKeyBackgroundLocked
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647387));
            }
        }

        public Color VirtualKeyboardKeyLedStatus
        {
            get
            {
                return GetColor(StringResolver.GetString(-1889647398));
            }
        }

        /// <summary>
        /// Shared by every themed property. It turns the theme's text value for a key into a WPF
        /// Color, and it never throws for a value that fails to parse.
        /// </summary>
        private Color GetColor(string key)
        {
            // The raw value is whatever string the theme holds for the key; the HSL parser decides
            // whether it is usable.
            string color = _theme.GetColor(key);

            // Both a failed parse and a null result give HotPink instead of an exception. A
            // missing or malformed theme entry therefore shows up in the UI as an out-of-place
            // color rather than stopping rendering.
            if (!HslColor.TryParse(color, out HslColor hslColor) || hslColor == null)
            {
                return Colors.HotPink;
            }
            
            // The explicit conversion turns the parsed HSL value into RGB channels. Alpha is
            // passed through as well, so the final Color keeps the transparency of the parsed
            // value.
            var rgb = (RgbColor)hslColor;
            return Color.FromArgb(rgb.Alpha, rgb.Red, rgb.Green, rgb.Blue);
        }
    }
}
