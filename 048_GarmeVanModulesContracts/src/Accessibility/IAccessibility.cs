using GarmeVan.Configuration;
using GarmeVan.Magnifier;

using JsonRPC;

using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Accessibility
{
	/// <summary>
	/// A callback function for when an accessibility value changes.
	/// </summary>
	/// <typeparam name="T">Type of the new value.</typeparam>
	/// <param name="newValue">The new value.</param>
	public delegate void AccessibilityValueChangedEventHandler<T>(T newValue);


	/// <summary>
	/// Describes an accessibility object. This object allows to configure screen
	/// accessibility. This includes a screen magnifier, color filter, reduced work area,
	/// adjust brightness and a screen reader.
	/// </summary>
	[RPC("garmeVan.accessibility")]
	public interface IAccessibility
	{
		/// <summary>
		/// Returns the <see cref="IMagnification"/> object which can be used to access the
		/// screen magnifier.
		/// </summary>
		[RPC]
		GarmeVan.Magnifier.IMagnification Magnification { get; }

		/// <summary>
		/// Returns the <see cref="IScreenReaderSystem"/> object which can be used to access
		/// the screen reader.
		/// </summary>
		[RPC]
		IScreenReaderSystem ScreenReader { get; }


		/// <summary>
		/// Gets or sets the screen color enhancement setting.
		/// </summary>
		[RPC]
		ColorFilter ColorFilter { get; set; }

		/// <summary>
		/// Fired when the color filter of the screen changed.
		/// </summary>
		[RPC]
		event AccessibilityValueChangedEventHandler<ColorFilter> ColorFilterChanged;


		/// <summary>
		/// Gets or sets the work area reduction setting.
		/// </summary>
		[RPC]
		bool ReduceWorkArea { get; set; }

		/// <summary>
		/// Fired when the work area reduction setting changed.
		/// </summary>
		[RPC]
		event AccessibilityValueChangedEventHandler<bool> ReduceWorkAreaChanged;


		/// <summary>
		/// Gets or sets the brightness of all monitors.
		/// </summary>
		[RPC]
		float Brightness { get; set; }

		/// <summary>
		/// Resets the brightness back to it's original value.
		/// </summary>
		[RPC]
		void ResetBrightness();

		/// <summary>
		/// Contains <see langword="true"/> when the brightness can be controlled.
		/// </summary>
		[RPC(CacheType = CacheType.Static)]
		bool CanControlBrightness { get; }

		/// <summary>
		/// Fired when the brightness changed.
		/// </summary>
		[RPC]
		event AccessibilityValueChangedEventHandler<float> BrightnessChanged;


		/// <summary>
		/// Gets or sets the accessibility button visibility.
		/// </summary>
		[RPC]
		bool IsAccessibilityButtonVisible { get; set; }

		/// <summary>
		/// Fired when <see cref="IsAccessibilityButtonVisible"/> changed.
		/// </summary>
		[RPC]
		event AccessibilityValueChangedEventHandler<bool> IsAccessibilityButtonVisibleChanged;


		/// <summary>
		/// Shows the accessibility menu (aka accessibility dialog).
		/// </summary>
		/// <param name="settings">
		/// The settings that describe dialog appearance.
		/// </param>
		[RPC]
		GarmeVan.Modules.Contracts.UI.Dialogs.INoResultDialog ShowMenu(GarmeVan.Modules.Contracts.UI.Dialogs.AccessibilityMenuDialogSettings settings = null);

		/// <summary>
		/// Gets or sets the accessibility menu visibility.
		/// </summary>
		[RPC]
		bool IsMenuVisible { get; set; }

		/// <summary>
		/// Fired when <see cref="IsMenuVisible"/> changed.
		/// </summary>
		[RPC]
		event AccessibilityValueChangedEventHandler<bool> MenuVisibilityChanged;
	}


	/// <summary>
	/// A callback function for when a screen reader value changes.
	/// </summary>
	/// <typeparam name="T">Type of the new value.</typeparam>
	/// <param name="newValue">The new value.</param>
	public delegate void ScreenReaderValueChangedEventHandler<T>(T newValue);


	/// <summary>
	/// Describes the screen reader system which handles all GarmeVan
	/// or <see href="https://nvaccess.org/">NVDA</see> screen reader features.
	/// </summary>
	[RPC("garmeVan.screenReader")]
	public interface IScreenReaderSystem : System.IDisposable
	{
		/// <summary>
		/// Gets or sets the screen reader enabled state.
		/// </summary>
		[RPC]
		bool Enabled { get; set; }

		/// <summary>
		/// Fired when the screen reader enabled state changed.
		/// </summary>
		[RPC]
		event ScreenReaderValueChangedEventHandler<bool> EnabledChanged;


		/// <summary>
		/// Sets the screen reader enabled state. Checks if an Internet Explorer main window is focused
		/// in which the state can not be changed and also displays an questionnaire on whether the
		/// live region configuration is accurate or not.
		/// </summary>
		[RPC]
		Task SetEnabledAsync(bool enabled);

		/// <summary>
		/// Changes the screen reader enabled state. Does not check whether an Internet Explorer
		/// main window is focused or requests a questionnaire. For that use <see cref="SetEnabledAsync(bool)"/> instead.
		/// </summary>
		[RPC]
		Task ChangeEnabledStateAsync(bool enabled);


		/// <summary>
		/// Switches the playback device (output) of both viewers to <c>"Default"</c> or the
		/// device detection by the
		/// <see cref="DefaultPlaybackDeviceRegex"/>
		/// configuration.
		/// </summary>
		/// <param name="useScreenReaderPlaybackDevice">
		/// If <paramref name="useScreenReaderPlaybackDevice"/> is <see langword="true"/>,
		/// the playback device will switch to the screen reader playback device. If <see langword="false"/>,
		/// the default windows playback device will be used.
		/// </param>
		[RPC]
		void SwitchPlaybackDevice(bool useScreenReaderPlaybackDevice);

		/// <summary>
		/// Gets or sets whether the playback device should be switched when
		/// the screen reader is activated or deactivated.
		/// </summary>
		[RPC]
		bool AutomaticallySelectPlaybackDeviceWhenActivated { get; set; }

		/// <summary>
		/// Gets or sets the regular expression terms to find a <b>screen reader</b> output
		/// different to the <c>"Default"</c> output.
		/// </summary>
		[RPC]
		string DefaultPlaybackDeviceRegex { get; set; }



		/// <summary>
		/// Gets or sets the speech speed by the built-in GarmeVan
		/// speech engine.
		/// </summary>
		[RPC]
		ScreenReader.SpeakSpeed SpeakSpeed { get; set; }

		/// <summary>
		/// Fired when <see cref="SpeakSpeed"/> changed.
		/// </summary>
		[RPC]
		event ScreenReaderValueChangedEventHandler<ScreenReader.SpeakSpeed> SpeakSpeedChanged;



		/// <summary>
		/// Gets or sets the preferred screen reader type to use. Currently
		/// supported screen readers are GarmeVan and NVDA.
		/// </summary>
		[RPC]
		GarmeVan.Configuration.ScreenReaderType Type { get; set; }

		/// <summary>
		/// Fired when <see cref="Type"/> changed.
		/// </summary>
		[RPC]
		event ScreenReaderValueChangedEventHandler<GarmeVan.Configuration.ScreenReaderType> TypeChanged;


		/// <summary>
		/// Returns the built-in GarmeVan object for text-to-speech synthesization.
		/// You may use this object directly to speak text.
		/// </summary>
		[RPC]
		ScreenReader.IScreenReader GarmeVan { get; }
	}
}
