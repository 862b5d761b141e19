/*
 * Declares the UI theme over JSON-RPC together with a color mapper for WPF. The theme holds its
 * colors as strings, along with a theme name, a border radius and a palette. It offers get and set
 * by color name, a Changed event and Refresh. The mapper exposes fixed System.Windows.Media.Color
 * values for windows, title bars, title-bar buttons, dialog buttons, scroll areas, progress and
 * the virtual keyboard.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI
{
    [RPC("garmeVan.ui.theme")]
    public interface ITheme
    {
        /// <summary>
        /// Colors returns ThemeColorProperty entries, while GetColor and SetColor below address
        /// single colors by name.
        /// </summary>
        [RPC]
        ThemeColorProperty[] Colors { get; }

        [RPC]
        string PrimaryColor { get; set; }

        [RPC]
        string ForegroundColor { get; set; }

        [RPC]
        string HighlightColor { get; set; }

        [RPC]
        string ThemeName { get; set; }

        [RPC]
        int BorderRadius { get; set; }

        [RPC]
        Palette Palette { get; set; }

        /// <summary>
        /// Colors pass in and out of SetColor and GetColor as strings, unlike the typed Color
        /// values of IThemeColorMapper.
        /// </summary>
        [RPC]
        void SetColor(string name, string color);

        [RPC]
        string GetColor(string name);

        [RPC]
        event ThemeChangedEventHandler Changed;

        [RPC]
        void Refresh();

        /// <summary>
        /// ThemeColorMapper carries no RPC attribute, unlike the other members of ITheme, and
        /// IThemeColorMapper has none either.
        /// </summary>
        IThemeColorMapper ThemeColorMapper { get; }
    }

    /// <summary>
    /// Every member is a read-only WPF color. Names run from element to part to state suffix, such
    /// as Hover, Press, Pressed, Focused or Locked, and carry no suffix for the resting state.
    /// </summary>
    public interface IThemeColorMapper
    {
        System.Windows.Media.Color WindowTextHeadlineColor { get; }
        System.Windows.Media.Color WindowTextSubHeadlineColor { get; }
        System.Windows.Media.Color WindowTextDescriptionColor { get; }
        System.Windows.Media.Color WindowIconColor { get; }
        System.Windows.Media.Color WindowBackground { get; }
        System.Windows.Media.Color WindowBorderBrush { get; }
        System.Windows.Media.Color WindowBorderBrushFocused { get; }

        /// <summary>
        /// Title bar border, background and foreground colors each come as a plain and a Focused
        /// pair.
        /// </summary>
        System.Windows.Media.Color WindowTitleBarBorder { get; }
        System.Windows.Media.Color WindowTitleBarBorderFocused { get; }
        System.Windows.Media.Color WindowTitleBarBackground { get; }
        System.Windows.Media.Color WindowTitleBarBackgroundFocused { get; }
        System.Windows.Media.Color WindowTitleBarForeground { get; }
        System.Windows.Media.Color WindowTitleBarForegroundFocused { get; }

        /// <summary>
        /// Title bar button background and foreground each come in resting, Hover and Press
        /// variants.
        /// </summary>
        System.Windows.Media.Color WindowTitleBarButtonBackground { get; }
        System.Windows.Media.Color WindowTitleBarButtonBackgroundHover { get; }
        System.Windows.Media.Color WindowTitleBarButtonBackgroundPress { get; }
        System.Windows.Media.Color WindowTitleBarButtonForeground { get; }
        System.Windows.Media.Color WindowTitleBarButtonForegroundHover { get; }
        System.Windows.Media.Color WindowTitleBarButtonForegroundPress { get; }

        /// <summary>
        /// Dialog buttons repeat those variants and add Border colors, including a Focused border.
        /// </summary>
        System.Windows.Media.Color DialogButtonBackground { get; }
        System.Windows.Media.Color DialogButtonBackgroundHover { get; }
        System.Windows.Media.Color DialogButtonBackgroundPress { get; }
        System.Windows.Media.Color DialogButtonForeground { get; }
        System.Windows.Media.Color DialogButtonForegroundHover { get; }
        System.Windows.Media.Color DialogButtonForegroundPress { get; }
        System.Windows.Media.Color DialogButtonBorder { get; }
        System.Windows.Media.Color DialogButtonBorderHover { get; }
        System.Windows.Media.Color DialogButtonBorderPress { get; }
        System.Windows.Media.Color DialogButtonBorderFocused { get; }
        System.Windows.Media.Color DialogScrollboxBackground { get; }
        System.Windows.Media.Color DialogScrollboxForeground { get; }
        System.Windows.Media.Color DialogScrollbarBackground { get; }
        System.Windows.Media.Color DialogScrollbarForeground { get; }
        System.Windows.Media.Color DialogScrollbarForegroundHover { get; }

        System.Windows.Media.Color DialogProgress { get; }

        /// <summary>
        /// Virtual keyboard key foreground and background each come in resting, Hover, Pressed and
        /// Locked variants, and only the foreground has a Special variant.
        /// </summary>
        System.Windows.Media.Color VirtualKeyboardBackground { get; }
        System.Windows.Media.Color VirtualKeyboardBorder { get; }
        System.Windows.Media.Color VirtualKeyboardScrollbarBackground { get; }
        System.Windows.Media.Color VirtualKeyboardScrollbarThumb { get; }
        System.Windows.Media.Color VirtualKeyboardKeyForeground { get; }
        System.Windows.Media.Color VirtualKeyboardKeyForegroundSpecial { get; }
        System.Windows.Media.Color VirtualKeyboardKeyForegroundHover { get; }
        System.Windows.Media.Color VirtualKeyboardKeyForegroundPressed { get; }
        System.Windows.Media.Color VirtualKeyboardKeyForegroundLocked { get; }
        System.Windows.Media.Color VirtualKeyboardKeyBackground { get; }
        System.Windows.Media.Color VirtualKeyboardKeyBackgroundHover { get; }
        System.Windows.Media.Color VirtualKeyboardKeyBackgroundPressed { get; }
        System.Windows.Media.Color VirtualKeyboardKeyBackgroundLocked { get; }
    };
}
