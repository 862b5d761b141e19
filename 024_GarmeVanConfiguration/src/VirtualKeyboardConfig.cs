/*
 * Holds the settings for an on-screen keyboard as a plain mutable bag of values: each property
 * reads and writes its own backing field with no validation, conversion or change notification, so
 * the code that uses it must check ranges and combinations itself. With no constructor, a new
 * instance starts with every flag false, both timeouts zero, every string null, ScaleFactor null
 * and each enum at its zero value.
 */
namespace GarmeVan.Configuration
{
	public class VirtualKeyboardConfig
	{
		private bool allowRepeatingKeys;

		private bool autoCollapse;

		/// <summary>
		/// Whole seconds in a long; nothing here rejects zero or negative values, and the value is
		/// kept whether or not AutoCollapse is true.
		/// </summary>
		private long autoCollapseTimeoutInSeconds;

		private bool autoExpand;

		/// <summary>
		/// Same storage rules as the collapse timeout: any long is accepted and it is stored
		/// independently of AutoExpand.
		/// </summary>
		private long autoExpandTimeoutInSeconds;

		/// <summary>
		/// Defaults to false, so a freshly created config describes a disabled keyboard until this
		/// is set.
		/// </summary>
		private bool enabled;

		private VirtualKeyboardFloatingPosition floatingDefaultPosition;

		private Unit2D floatingOffset;

		private bool hideWhenCollapsed;

		private bool hideWhenUserIsIdle;

		/// <summary>
		/// Layout, LayoutObject and LayoutUrl are three independent strings; nothing in this class
		/// ensures only one is set or picks which one wins.
		/// </summary>
		private string layout;

		private string layoutObject;

		private string layoutUrl;

		private VirtualKeyboardDockMode mode;

		private bool playSounds;

		/// <summary>
		/// Nullable so that an unset scale (null) stays distinct from an explicit value such as
		/// 1.0; zero and negative numbers are stored as given.
		/// </summary>
		private double? scaleFactor;

		private bool showDockUndockButton;

		private bool showKeyboardLanguageChanger;

		private bool startExpanded;

		private bool useHtmlKeyboard;

		public bool AllowRepeatingKeys
		{
			get
			{
				return allowRepeatingKeys;
			}
			set
			{
				allowRepeatingKeys = value;
			}
		}

		public bool AutoCollapse
		{
			get
			{
				return autoCollapse;
			}
			set
			{
				autoCollapse = value;
			}
		}

		public long AutoCollapseTimeoutInSeconds
		{
			get
			{
				return autoCollapseTimeoutInSeconds;
			}
			set
			{
				autoCollapseTimeoutInSeconds = value;
			}
		}

		public bool AutoExpand
		{
			get
			{
				return autoExpand;
			}
			set
			{
				autoExpand = value;
			}
		}

		public long AutoExpandTimeoutInSeconds
		{
			get
			{
				return autoExpandTimeoutInSeconds;
			}
			set
			{
				autoExpandTimeoutInSeconds = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		public VirtualKeyboardFloatingPosition FloatingDefaultPosition
		{
			get
			{
				return floatingDefaultPosition;
			}
			set
			{
				floatingDefaultPosition = value;
			}
		}

		public Unit2D FloatingOffset
		{
			get
			{
				return floatingOffset;
			}
			set
			{
				floatingOffset = value;
			}
		}

		public bool HideWhenCollapsed
		{
			get
			{
				return hideWhenCollapsed;
			}
			set
			{
				hideWhenCollapsed = value;
			}
		}

		public bool HideWhenUserIsIdle
		{
			get
			{
				return hideWhenUserIsIdle;
			}
			set
			{
				hideWhenUserIsIdle = value;
			}
		}

		public string Layout
		{
			get
			{
				return layout;
			}
			set
			{
				layout = value;
			}
		}

		public string LayoutObject
		{
			get
			{
				return layoutObject;
			}
			set
			{
				layoutObject = value;
			}
		}

		public string LayoutUrl
		{
			get
			{
				return layoutUrl;
			}
			set
			{
				layoutUrl = value;
			}
		}

		public VirtualKeyboardDockMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}

		public bool PlaySounds
		{
			get
			{
				return playSounds;
			}
			set
			{
				playSounds = value;
			}
		}

		public double? ScaleFactor
		{
			get
			{
				return scaleFactor;
			}
			set
			{
				scaleFactor = value;
			}
		}

		public bool ShowDockUndockButton
		{
			get
			{
				return showDockUndockButton;
			}
			set
			{
				showDockUndockButton = value;
			}
		}

		public bool ShowKeyboardLanguageChanger
		{
			get
			{
				return showKeyboardLanguageChanger;
			}
			set
			{
				showKeyboardLanguageChanger = value;
			}
		}

		public bool StartExpanded
		{
			get
			{
				return startExpanded;
			}
			set
			{
				startExpanded = value;
			}
		}

		public bool UseHtmlKeyboard
		{
			get
			{
				return useHtmlKeyboard;
			}
			set
			{
				useHtmlKeyboard = value;
			}
		}
	}
}
