/*
 * Holds the UI theme as a flat list of named CSS hex colors and copies it into the static WPF
 * style properties. Each update applies three layers in order, with later layers overwriting
 * earlier ones: entries of defaultcolors.json resolved against a palette built from the primary,
 * highlight and foreground colors; then an optional theme.json named by ThemeName; then the colors
 * from the configuration. The setters for the three color inputs clear the theme name, rebuild the
 * palette and reapply the layers. Every update ends by raising Changed, and the constructor
 * subscribes the copy into StyleProperties to that event. Invalid or unresolvable colors are
 * logged and replaced with black.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Colors;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.WPF;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using System.IO;

namespace GarmeVan.Modules.UI
{
    public class Theme : ITheme
    {
        /// <summary>
        /// Name/color pairs looked up linearly by exact name. Names stay unique because
        /// SetDefaultColorValue updates an existing entry instead of adding a second one.
        /// </summary>
        private readonly List<ThemeColorProperty> _colors = new List<ThemeColorProperty>();
        private readonly GarmeVanConfig _config;
        private readonly IEnvironment _environment;
        private readonly ILogger _logger;
        private readonly ThemeColorMapper _colorMapper;
        /// <summary>
        /// Color overrides from the configuration, applied as the last layer. When null, that layer
        /// is skipped.
        /// </summary>
        private readonly JObject _defaultColors;
        private int _borderRadius;
        private string _foregroundColor;
        private string _highlightColor;
        private Palette _palette;
        /// <summary>
        /// A null or empty value disables the theme-file layer. The color setters and SetColor set
        /// it to empty on purpose.
        /// </summary>
        private string _themeName;
        private string _primaryColor;
        private ThemeChangedEventHandler _themeChanged;

        public Theme(GarmeVanConfig config, IEnvironment environment, ILogger logger)
        {
            _environment = environment;
            _logger = logger;
            _config = config;
            _colorMapper = new ThemeColorMapper(this);
            // Merges the theme constants XAML from the GarmeVan.Modules.Core assembly into the
            // application-wide resources. This needs a running WPF Application, because
            // Application.Current is null otherwise.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("GarmeVan.Modules.Core;component/themes/themeconstants.xaml", UriKind.RelativeOrAbsolute) });
            // A null Colors value yields null and its layer is skipped. A JSON value that is not
            // an object makes this cast throw.
            _defaultColors = (JObject)config.Ui.Theme.Colors;
            // The fallbacks here and for the primary color apply only when the configured value is
            // null. An empty string is kept as is, and an empty theme name disables the theme
            // file.
            _themeName = config.Ui.Theme.Id ?? "green.min.json";
            _borderRadius = (int)config.Ui.Theme.BorderRadius;
            _primaryColor = config.Ui.Theme.PrimaryColor ?? "#00CC9A";
            _highlightColor = config.Ui.Theme.HighlightColor;
            _foregroundColor = config.Ui.Theme.ForegroundColor;
            LoadDefaultColors();
            // Builds the palette before the brushes are applied, because
            // UpdateWithPalette(Palette) resolves the names in defaultcolors.json against it.
            GeneratePalette();
            UpdateBrushesWithCurrentThemeValues();
            // Called directly because Changed has no subscriber yet when
            // UpdateBrushesWithCurrentThemeValues raises it. The subscription on the next line
            // keeps StyleProperties in step with every later update.
            UpdateStylePropertiesWithCurrentValues();
            Changed += UpdateStylePropertiesWithCurrentValues;
        }

        public IThemeColorMapper ThemeColorMapper => _colorMapper;

        /// <summary>
        /// Returns a new array on each call, but its elements are the same ThemeColorProperty
        /// objects that later updates modify in place.
        /// </summary>
        public ThemeColorProperty[] Colors => _colors.ToArray();

        /// <summary>
        /// Primary color of the theme which is used for various UI elements. Setting the primary color will reset the theme (if not empty).
        /// </summary>
        public string PrimaryColor
        {
            get => _primaryColor;
            set
            {
                _primaryColor = value;
                // Clearing the name stops the theme file from overwriting the colors derived from
                // the new primary color in the update below.
                _themeName = string.Empty;
                GeneratePalette();
                UpdateBrushesWithCurrentThemeValues();
            }
        }

        /// <summary>
        /// Dialog button foreground color. Setting the color will reset the theme (if not empty).
        /// </summary>
        public string ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                _foregroundColor = value;
                _themeName = string.Empty;
                GeneratePalette();
                UpdateBrushesWithCurrentThemeValues();
            }
        }

        /// <summary>
        /// Color of selections. Setting the highlight color will reset the theme (if not empty).
        /// </summary>
        public string HighlightColor
        {
            get => _highlightColor;
            set
            {
                _highlightColor = value;
                _themeName = string.Empty;
                GeneratePalette();
                UpdateBrushesWithCurrentThemeValues();
            }
        }

        /// <summary>
        /// Loads theme from file located in extensions folder.
        /// </summary>
        public string ThemeName
        {
            get => _themeName;
            set
            {
                _themeName = value;
                // Does not rebuild the palette. The palette layer is reapplied unchanged, and then
                // the named theme.json is loaded on top of it.
                UpdateBrushesWithCurrentThemeValues();
            }
        }

        /// <summary>
        /// Gets or sets the border radius of various windows and UI elements (like the virtual keyboard, tooltips and buttons).
        /// Changing it will immediately update the UI of all windows.
        /// </summary>
        public int BorderRadius
        {
            get => _borderRadius;
            set
            {
                _borderRadius = value;
                // Invoking the event below also runs UpdateStylePropertiesWithCurrentValues, which
                // assigns BorderRadius again together with every color.
                StyleProperties.BorderRadius = BorderRadius;
                _themeChanged?.Invoke();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Palette"/> that contains all UI colors of the theme.
        /// </summary>
        public Palette Palette
        {
            get => _palette;
            set
            {
                _palette = value;
                // Uses the given palette as is and does not rebuild it. A later change to a color
                // input or a call to Refresh replaces it with a generated palette.
                UpdateBrushesWithCurrentThemeValues();
            }
        }

         /// <summary>
        /// Occurs when the <see cref="ITheme"/> has changed.
        /// </summary>
        public event ThemeChangedEventHandler Changed
        {
            // Handlers are stored in a private delegate and run synchronously, in subscription
            // order, each time the theme raises the event.
            add => _themeChanged += value;
            remove => _themeChanged -= value;
        }

        /// <summary>
        /// Returns the color of a theme color property specified by its name.
        /// </summary>
        /// <param name="name">The name of the color property, like "theme.window.background".</param>
        /// <returns>The color of the specified theme color property.</returns>
        public string GetColor(string name)
        {
            var property = _colors.FirstOrDefault(o => o.Name == name);
            // An unknown name returns the raw primary color string, which is not normalized to CSS
            // hex the way stored colors are.
            if (property == null)
                return _primaryColor;
            return property.Color;
        }

        /// <summary>
        /// Sets the color of a theme color property specified by its name.
        /// </summary>
        /// <param name="name">
        /// The name of the color property, like "theme.window.background".
        /// If the name couldn't be found a new color property will be created.
        /// </param>
        /// <param name="color">The new color string (must be CSS hex value).</param>
        public void SetColor(string name, string color)
        {
            _themeName = string.Empty;
            // The value is stored as given, after normalizing it to CSS hex. A later full update
            // rewrites any key that appears in defaultcolors.json, in the theme file or in the
            // configured colors.
            SetDefaultColorValue(name, color);
            _themeChanged?.Invoke();
        }

        /// <summary>
        /// Applies a refresh to current UI bindings like Stylesheet Changed. Necessary for theme color mapper.
        /// </summary>
        public void Refresh()
        {
            GeneratePalette();
            UpdateBrushesWithCurrentThemeValues();
        }

        private void UpdateStylePropertiesWithCurrentValues()
        {
            // Copies the scale factor, border radius and every color the mapper exposes into
            // StyleProperties. The mapper was handed this instance at construction.
            StyleProperties.WindowScaleFactor = _config.Ui.Scaling;
            StyleProperties.BorderRadius = BorderRadius;
            StyleProperties.WindowBackground = _colorMapper.WindowBackground;
            StyleProperties.WindowBorderBrush = _colorMapper.WindowBorderBrush;
            StyleProperties.WindowBorderBrushFocused = _colorMapper.WindowBorderBrushFocused;
            StyleProperties.WindowTitleBarBackground = _colorMapper.WindowTitleBarBackground;
            StyleProperties.WindowTitleBarBackgroundFocused = _colorMapper.WindowTitleBarBackgroundFocused;
            StyleProperties.WindowTitleBarForeground = _colorMapper.WindowTitleBarForeground;
            StyleProperties.WindowTitleBarForegroundFocused = _colorMapper.WindowTitleBarForegroundFocused;
            StyleProperties.WindowTitleBarBorder = _colorMapper.WindowTitleBarBorder;
            StyleProperties.WindowTitleBarBorderFocused = _colorMapper.WindowTitleBarBorderFocused;
            StyleProperties.WindowTitleBarButtonBackground = _colorMapper.WindowTitleBarButtonBackground;
            StyleProperties.WindowTitleBarButtonBackgroundHover = _colorMapper.WindowTitleBarButtonBackgroundHover;
            StyleProperties.WindowTitleBarButtonBackgroundPress = _colorMapper.WindowTitleBarButtonBackgroundPress;
            StyleProperties.WindowTitleBarButtonForeground = _colorMapper.WindowTitleBarButtonForeground;
            StyleProperties.WindowTitleBarButtonForegroundHover = _colorMapper.WindowTitleBarButtonForegroundHover;
            StyleProperties.WindowTitleBarButtonForegroundPress = _colorMapper.WindowTitleBarButtonForegroundPress;
            StyleProperties.WindowTextHeadlineColor = _colorMapper.WindowTextHeadlineColor;
            StyleProperties.WindowTextSubHeadlineColor = _colorMapper.WindowTextSubHeadlineColor;
            StyleProperties.WindowTextDescriptionColor = _colorMapper.WindowTextDescriptionColor;
            StyleProperties.WindowIconColor = _colorMapper.WindowIconColor;
            StyleProperties.DialogButtonBackground = _colorMapper.DialogButtonBackground;
            StyleProperties.DialogButtonBackgroundHover = _colorMapper.DialogButtonBackgroundHover;
            StyleProperties.DialogButtonBackgroundPress = _colorMapper.DialogButtonBackgroundPress;
            StyleProperties.DialogButtonForeground = _colorMapper.DialogButtonForeground;
            StyleProperties.DialogButtonForegroundHover = _colorMapper.DialogButtonForegroundHover;
            StyleProperties.DialogButtonForegroundPress = _colorMapper.DialogButtonForegroundPress;
            StyleProperties.DialogButtonBorder = _colorMapper.DialogButtonBorder;
            StyleProperties.DialogButtonBorderHover = _colorMapper.DialogButtonBorderHover;
            StyleProperties.DialogButtonBorderPress = _colorMapper.DialogButtonBorderPress;
            StyleProperties.DialogButtonBorderFocused = _colorMapper.DialogButtonBorderFocused;
            StyleProperties.DialogScrollboxBackground = _colorMapper.DialogScrollboxBackground;
            StyleProperties.DialogScrollboxForeground = _colorMapper.DialogScrollboxForeground;
            StyleProperties.DialogScrollbarBackground = _colorMapper.DialogScrollbarBackground;
            StyleProperties.DialogScrollbarForeground = _colorMapper.DialogScrollbarForeground;
            StyleProperties.DialogScrollbarForegroundHover = _colorMapper.DialogScrollbarForegroundHover;
            StyleProperties.DialogProgress = _colorMapper.DialogProgress;
            StyleProperties.VirtualKeyboardBackground = _colorMapper.VirtualKeyboardBackground;
            StyleProperties.VirtualKeyboardBorder = _colorMapper.VirtualKeyboardBorder;
            StyleProperties.VirtualKeyboardScrollbarBackground = _colorMapper.VirtualKeyboardScrollbarBackground;
            StyleProperties.VirtualKeyboardScrollbarThumb = _colorMapper.VirtualKeyboardScrollbarThumb;
            StyleProperties.VirtualKeyboardKeyBackground = _colorMapper.VirtualKeyboardKeyBackground;
            StyleProperties.VirtualKeyboardKeyBackgroundLocked = _colorMapper.VirtualKeyboardKeyBackgroundLocked;
            StyleProperties.VirtualKeyboardKeyBackgroundHover = _colorMapper.VirtualKeyboardKeyBackgroundHover;
            StyleProperties.VirtualKeyboardKeyBackgroundPressed = _colorMapper.VirtualKeyboardKeyBackgroundPressed;
            StyleProperties.VirtualKeyboardKeyForeground = _colorMapper.VirtualKeyboardKeyForeground;
            StyleProperties.VirtualKeyboardKeyForegroundHover = _colorMapper.VirtualKeyboardKeyForegroundHover;
            StyleProperties.VirtualKeyboardKeyForegroundLocked = _colorMapper.VirtualKeyboardKeyForegroundLocked;
            StyleProperties.VirtualKeyboardKeyForegroundPressed = _colorMapper.VirtualKeyboardKeyForegroundPressed;
            StyleProperties.VirtualKeyboardKeyForegroundSpecial = _colorMapper.VirtualKeyboardKeyForegroundSpecial;
            StyleProperties.VirtualKeyboardKeyLedStatus = _colorMapper.VirtualKeyboardKeyLedStatus;
        }

        private void SetDefaultColorValue(string name, string color)
        {
            // The parsed color is stored in its ToCssHex form. If parsing fails, the parsed value
            // of "#000" is stored instead, whichever property is being set.
            if (!HslColor.TryParse(color, out HslColor parsedColor))
            {
                _logger.Error("The HSL color used for HighlightColor ('" + color + "') is invalid. A black color is used as a fallback.");
                HslColor.TryParse("#000", out parsedColor);
            }
            ThemeColorProperty property = _colors.FirstOrDefault(o => o.Name == name);
            if (property == null)
            {
                property = new ThemeColorProperty
                {
                    Name = name,
                    Color = parsedColor.ToCssHex()
                };
                _colors.Add(property);
            }
            else
            {
                property.Color = parsedColor.ToCssHex();
            }
        }

        private void UpdateBrushesWithCurrentThemeValues()
        {
            // The layer order decides precedence. Palette-resolved defaults come first, the theme
            // file overwrites them, and the configured colors overwrite both. The event is raised
            // only after all three layers are applied.
            UpdateWithPalette(_palette);
            LoadThemeFromGarmeVanConfig();
            if (_defaultColors != null)
            {
                UpdateWithPalette(_defaultColors);
            }
            _themeChanged?.Invoke();
        }

        private void GeneratePalette()
        {
            // The results of these two parses are not checked, so whatever TryParse outputs for an
            // invalid or null highlight or foreground color is passed to the palette generator.
            _ = HslColor.TryParse(_highlightColor, out HslColor hlColor);
            _ = HslColor.TryParse(_foregroundColor, out HslColor fgColor);
            // If the primary color does not parse, the previous palette is kept. During
            // construction that leaves it null.
            if (HslColor.TryParse(_primaryColor, out HslColor hsl))
            {
                _palette = Palette.GenerateFromPrimaryColor(hsl, hlColor, fgColor);
            }
        }

        private void LoadThemeFromGarmeVanConfig()
        {
            if (string.IsNullOrEmpty(_themeName))
                return;
            // For ThemeName "green.min.json", this expands to
            // %GarmeVanPath%Extensions\Themes\green.min.json\theme.json, so the name is used as a
            // folder name.
            string path = _environment.Expand("%GarmeVanPath%Extensions\\Themes\\" + _themeName + "\\theme.json");
            JObject config;
            try
            {
                config = JObject.Parse(File.ReadAllText(path));
            }
            catch
            {
                _logger.Error("Couldn't apply theme file: " + path);
                return;
            }
            UpdateWithPalette(config);
        }

        private JObject LoadDefaultColors()
        {
            // The file is read from disk again on every call. UpdateWithPalette(Palette) calls
            // this on each update, so edits to the file take effect on the next update.
            string path = _environment.Expand("%GarmeVanPath%Extensions/Themes/Resources/defaultcolors.json");
            JObject config;
            try
            {
                config = JObject.Parse(File.ReadAllText(path));
            }
            catch
            {
                _logger.ShouldNotHappen("Couldn't load default colors: " + path);  
                return null;
            }
            return config;
        }

        private void UpdateWithPalette(JObject themeColors)
        {
            List<string> updatedColors = new List<string>();

            foreach (var color in themeColors)
            {
                // Entries whose key begins with "$" are not stored as colors. They can still be
                // read when another entry's reference resolves to them.
                if (color.Key.StartsWith("$"))
                {
                    continue;
                }

                string value = ConvertToCssString(color.Key, null, ref themeColors);
                updatedColors.Add(color.Key);
                SetDefaultColorValue(color.Key, value);
            }
        }

        private void UpdateWithPalette(Palette palette)
        {
            string value;
            // A null palette becomes an empty object, so every default entry that names a palette
            // member falls back to black.
            JObject jobj = palette == null ? new JObject() : JObject.FromObject(palette, JsonRPC.JsonSerializerHelper.DefaultSerializer);
            JObject defaultColors = LoadDefaultColors();
            // Without defaultcolors.json this layer does nothing. Already stored colors keep their
            // values.
            if (defaultColors == null)
                return;
            foreach (var color in defaultColors)
            {
                value = color.Value.Value<string>();
                if (string.IsNullOrEmpty(value))
                {
                    // No color is set here, so the property keeps any earlier value or stays
                    // absent until another layer supplies it.
                    _logger.Error("The theme color '" + color.Key + "' is not defined, and no valid value exists for the fallback.");
                }
                else
                {
                    // Each entry holds either a literal color or the name of a palette member. For
                    // example, an entry mapping "theme.window.background" to a name such as
                    // "Background" takes the value of the serialized palette member with exactly
                    // that name.
                    if (HslColor.CanParse(value))
                    {
                        SetDefaultColorValue(color.Key, value);
                    }
                    else
                    {                        
                        var jvalue = jobj.GetValue(value);
                        if (jvalue != null)
                        {
                            // The palette value is parsed again in SetDefaultColorValue, so an
                            // invalid palette color also ends up black.
                            SetDefaultColorValue(color.Key, jvalue.Value<string>());
                        }
                        else
                        {
                            SetDefaultColorValue(color.Key, "#000000");
                            _logger.Error("The palette color '" + value + "' could not be found (defined for '" + color.Key + "'). A black color is used as a fallback.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves chains of "$" references within one JSON object. Path records the keys visited,
        /// joined by " -&gt; ". For {"a":"$b","b":"#fff"}, the call for "a" sets path to "a", reads
        /// "$b", recurses with path "a -&gt; b", and returns "#fff". The returned string is
        /// validated only later, by SetDefaultColorValue.
        /// </summary>
        private string ConvertToCssString(string key, string path, ref JObject themeColors)
        {
            if (path == null)
            {
                path = key;
            }
            else
            {
                // Detects cycles. For {"a":"$b","b":"$a"}, the third call has key "a" and path "a
                // -> b", whose parts contain "a", so it returns black. A self reference such as
                // {"a":"$a"} is caught on the second call.
                if (path.Split(new[] { " -> " }, StringSplitOptions.None).Contains(key))
                {
                    _logger.Error("Theme color '" + path + " -> " + key + "' references itself. A black color is used as a fallback.");
                    return "#000000";
                }
                path = path + " -> " + key;
            }
            JToken value = themeColors[key];
            if (value == null)
            {
                _logger.Error("Theme color '" + path + "' seems to be invalid. A black color is used as a fallback.");
                return "#000000";
            }
            // Numbers, objects and other non-string tokens are rejected, so only strings can be
            // colors or references.
            if (value.Type != JTokenType.String)
            {
                _logger.Error("Theme color '" + path + "'. Only string-values are allowed. A black color is used as a fallback.");
                return "#000000";
            }
            string color = themeColors[key].Value<string>();
            if (color.StartsWith("$"))
            {
                // The "$" is stripped before the lookup, so "$b" refers to the key "b".
                return ConvertToCssString(color.Substring(1), path, ref themeColors);
            }
            return color;
        }
    }
}
