/*
 * Defines a Button subclass that carries extra dependency properties for a style to bind to: a
 * corner radius, a text string, a file path string, and brushes for the hover, pressed and focused
 * states. The class itself never reads these values, so what they change on screen depends
 * entirely on the template that binds to them. The static constructor changes the default style
 * key so that WPF looks for a theme style keyed on this type instead of on Button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GarmeVan.WPF.Controls;

public class GarmeVanButton : Button {

	/// <summary>
	/// No default value is given, so the default is a CornerRadius with all four radii at zero,
	/// which gives square corners unless a style sets a radius.
	/// </summary>
	public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(GarmeVanButton), new FrameworkPropertyMetadata());
	/// <summary>
	/// Text and FileSource both default to null, so a template that binds to them must handle an
	/// unset value.
	/// </summary>
	public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(GarmeVanButton), new FrameworkPropertyMetadata());
	public static readonly DependencyProperty FileSourceProperty = DependencyProperty.Register(nameof(FileSource), typeof(string), typeof(GarmeVanButton), new FrameworkPropertyMetadata());
	/// <summary>
	/// All the state brushes default to null, so their getters can return null even though the
	/// property type is the non-nullable Brush.
	/// </summary>
	public static readonly DependencyProperty ForegroundHoverProperty = DependencyProperty.Register(nameof(ForegroundHover), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));
	public static readonly DependencyProperty ForegroundPressProperty = DependencyProperty.Register(nameof(ForegroundPress), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));
	public static readonly DependencyProperty BackgroundHoverProperty = DependencyProperty.Register(nameof(BackgroundHover), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));
	public static readonly DependencyProperty BackgroundPressProperty = DependencyProperty.Register(nameof(BackgroundPress), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));
	public static readonly DependencyProperty BorderBrushHoverProperty = DependencyProperty.Register(nameof(BorderBrushHover), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));
	public static readonly DependencyProperty BorderBrushPressProperty = DependencyProperty.Register(nameof(BorderBrushPress), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));
	public static readonly DependencyProperty BorderBrushFocusedProperty = DependencyProperty.Register(nameof(BorderBrushFocused), typeof(Brush), typeof(GarmeVanButton), new FrameworkPropertyMetadata(null));

	public CornerRadius CornerRadius {
		get => (CornerRadius)GetValue(CornerRadiusProperty);
		set => SetValue(CornerRadiusProperty, value);
	}

	public Brush BorderBrushFocused {
		get => (Brush)GetValue(BorderBrushFocusedProperty);
		set => SetValue(BorderBrushFocusedProperty, value);
	}

	public Brush BorderBrushHover {
		get => (Brush)GetValue(BorderBrushHoverProperty);
		set => SetValue(BorderBrushHoverProperty, value);
	}

	public Brush BorderBrushPress {
		get => (Brush)GetValue(BorderBrushPressProperty);
		set => SetValue(BorderBrushPressProperty, value);
	}

	public string? FileSource {
		get { return (string?)GetValue(FileSourceProperty); }
		set { SetValue(FileSourceProperty, value); }
	}

	public string? Text {
		get { return (string?)GetValue(TextProperty); }
		set { SetValue(TextProperty, value); }
	}

	public Brush ForegroundHover {
		get { return (Brush)GetValue(ForegroundHoverProperty); }
		set { SetValue(ForegroundHoverProperty, value); }
	}

	public Brush ForegroundPress {
		get { return (Brush)GetValue(ForegroundPressProperty); }
		set { SetValue(ForegroundPressProperty, value); }
	}

	public Brush BackgroundHover {
		get { return (Brush)GetValue(BackgroundHoverProperty); }
		set { SetValue(BackgroundHoverProperty, value); }
	}

	public Brush BackgroundPress {
		get { return (Brush)GetValue(BackgroundPressProperty); }
		set { SetValue(BackgroundPressProperty, value); }
	}

	/// <summary>
	/// Without this override the control would keep Button's implicit style and the template that
	/// uses the properties above would never be applied.
	/// </summary>
	static GarmeVanButton() {
		DefaultStyleKeyProperty.OverrideMetadata(typeof(GarmeVanButton), new FrameworkPropertyMetadata(typeof(GarmeVanButton)));
	}

}
