/*
 * Exposes WPF application resources as static typed properties. Each accessor passes its own
 * property name, through CallerMemberName, as the resource key, so a property reads or replaces
 * the entry of the same name in Application.Current.Resources. Color properties convert to and
 * from a SolidColorBrush, and BorderRadius converts to and from a uniform CornerRadius. The
 * thickness properties convert to and from a Thickness, and the remaining doubles are stored as
 * they are. All dictionary access goes through Get and Set, and both reject keys that are not
 * already present, so each resource must be defined before its property is used.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace GarmeVan.WPF
{
    /// <summary>
    /// A strong typed API for accessing control resources, e.g. the background color of a button.
    /// </summary>
    /// <remarks>
    /// This API provides strongly typed properties for accessing control resources. The resources
    /// must exist in the resources of the current application.
    /// </remarks>
    public class StyleProperties
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the visual border radius.
        /// </summary>
        public static double BorderRadius
        {
            // Reads only the TopLeft corner of the stored CornerRadius, so a resource of
            // CornerRadius(4, 8, 8, 4) reads back as 4.
            get => GetDoubleFromCornerRadius();
            // Writes a uniform CornerRadius, so setting 6 replaces any per-corner values with 6 on
            // all four corners.
            set => SetCornerRadiusFromDouble(value);
        }

        /// <summary>
        /// The resource key is this property's name, as it is for every property in this class, so
        /// renaming the property breaks the lookup unless the resource key is renamed with it.
        /// </summary>
        public static Color WindowTextHeadlineColor
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color WindowTextSubHeadlineColor
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color WindowTextDescriptionColor
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color WindowIconColor
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBackgroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBackgroundPress
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonForeground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonForegroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonForegroundPress
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBorder
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBorderHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBorderPress
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogButtonBorderFocused
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogScrollboxBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogScrollboxForeground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogScrollbarBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogScrollbarForeground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogScrollbarForegroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color DialogProgress
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardBorder
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardScrollbarBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardScrollbarThumb
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyForeground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyForegroundSpecial
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyLedStatus
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyForegroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyForegroundPressed
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyForegroundLocked
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyBackgroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyBackgroundPressed
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }

        public static Color VirtualKeyboardKeyBackgroundLocked
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Collapses a Thickness to its largest side, because a double cannot express per-side
        /// values; Thickness(2, 4, 3, 1) gives 4, and Thickness(5, 0, 5, 5) gives 5.
        /// </summary>
        protected static double ThicknessToDouble(Thickness thickness) => Math.Max(thickness.Left, Math.Max(thickness.Right, Math.Max(thickness.Top, thickness.Bottom)));

        /// <summary>
        /// Builds a CornerRadius with the same value on all four corners and stores it under the
        /// caller's name.
        /// </summary>
        protected static void SetCornerRadiusFromDouble(double value, [CallerMemberName] string name = null) => Set(new CornerRadius(value), name);

        /// <summary>
        /// Casts the stored resource to CornerRadius and returns its TopLeft radius; a resource of
        /// any other type makes the unboxing cast throw InvalidCastException.
        /// </summary>
        protected static double GetDoubleFromCornerRadius([CallerMemberName] string name = null) => Get<CornerRadius>(name).TopLeft;

        /// <summary>
        /// Stores a new SolidColorBrush instead of changing the existing one, so brush objects
        /// already handed out keep their old color; only consumers that look the key up again, such
        /// as DynamicResource references, get the new brush.
        /// </summary>
        protected static void SetBrushFromColor(Color value, [CallerMemberName] string name = null) => Set(new SolidColorBrush { Color = value }, name);

        /// <summary>
        /// Requires the resource to be a SolidColorBrush; a gradient or other brush type under this
        /// key makes the cast throw InvalidCastException.
        /// </summary>
        protected static Color GetColorFromBrush([CallerMemberName] string name = null) => Get<SolidColorBrush>(name).Color;

        /// <summary>
        /// Replaces the object stored under name; the name defaults to the calling member, which
        /// for a property setter is the property's name.
        /// </summary>
        protected static void Set(object value, [CallerMemberName] string name = null)
        {
            // Only existing keys may be replaced, so an undefined or misspelled resource name
            // fails with ArgumentOutOfRangeException instead of adding a new entry.
            if (!Application.Current.Resources.Contains(name))
            {
                throw new ArgumentOutOfRangeException(nameof(name), "The resource name '" + name + "' does not exist.");
            }

            // No type check is made here: the new object takes the place of whatever was stored,
            // so a later Get that expects a different type throws.
            Application.Current.Resources[name] = value;
        }
        
        /// <summary>
        /// Reads the resource named after the calling member and casts it to T; for value types the
        /// stored object must be exactly that type, so an int resource read through
        /// Get&lt;double&gt; throws InvalidCastException.
        /// </summary>
        protected static T Get<T>([CallerMemberName] string name = null)
        {
            if (!Application.Current.Resources.Contains(name))
            {
                throw new ArgumentOutOfRangeException(nameof(name), "The resource name '" + name + "' does not exist.");
            }

            return (T)Application.Current.Resources[name];
        }
        #endregion

        #region Undocumented
        /// <summary>
        /// These double properties store the value unconverted, so the resource must hold a boxed
        /// double for the getter's unboxing cast to succeed.
        /// </summary>
        public static double WindowScaleFactor
        {
            get => Get<double>();
            set => Set(value);
        }
        public static double WindowTitleBarHeight
        {
            get => Get<double>();
            set => Set(value);
        }
        public static double WindowTitleBarButtonWidth
        {
            get => Get<double>();
            set => Set(value);
        }
        public static double WindowTitleBarButtonHeight
        {
            get => Get<double>();
            set => Set(value);
        }
        public static double WindowTitleBarIconWidth
        {
            get => Get<double>();
            set => Set(value);
        }
        public static double WindowTitleBarIconHeight
        {
            get => Get<double>();
            set => Set(value);
        }
        public static double WindowBorderThickness
        {
            // Returns the widest side of the stored Thickness, so a border defined with unequal
            // sides reads back as its largest one.
            get => ThicknessToDouble(Get<Thickness>());
            // Writes the same width to all four sides.
            set => Set(new Thickness(value));
        }
        public static double WindowResizeThickness
        {
            // Reads back the largest side, which matches what the setter wrote as long as that
            // value is not negative.
            get => ThicknessToDouble(Get<Thickness>());
            // Writes the value to the left, right and bottom sides but 0 to the top; setting 4
            // stores Thickness(4, 0, 4, 4), which the getter reads back as 4.
            set => Set(new Thickness(value, 0, value, value));
        }
        public static Color WindowTitleBarBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarBackgroundFocused
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarForeground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarForegroundFocused
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarButtonForeground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarButtonForegroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarButtonForegroundPress
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarButtonBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarButtonBackgroundHover
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarButtonBackgroundPress
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        /// <summary>
        /// Despite the Brush in its name this is a Color; the stored resource must still be a
        /// SolidColorBrush, as for the other color properties.
        /// </summary>
        public static Color WindowBorderBrush
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowBorderBrushFocused
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowBackground
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        public static Color WindowTitleBarBorder
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        /// <summary>
        /// Like every color property, the getter throws ArgumentOutOfRangeException when no
        /// resource with this exact name exists.
        /// </summary>
        public static Color WindowTitleBarBorderFocused
        {
            get => GetColorFromBrush();
            set => SetBrushFromColor(value);
        }
        #endregion
    }
}
