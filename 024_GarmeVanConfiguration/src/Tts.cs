/*
 * Small option holders for accessibility toggle actions, plus a string-id and text pair. Each
 * toggle class stores nullable flags, so null, true and false remain three distinct stored states.
 * Every property only stores and returns its field, with no checks. TranslationConfiguration keeps
 * StringId and Text as plain strings, both null until set.
 */
namespace GarmeVan.Configuration
{
	public class ToggleAccessibilityMenuVisibilityActionConfig
	{
		bool? _show;

		public bool? Show { get => _show; set => _show = value; }
	}

	public class ToggleMagnificationActionConfig
	{
		bool? _enabled;

		public bool? Enabled { get => _enabled; set => _enabled = value; }
	}

	public class ToggleScreenReaderActionConfig
	{
		bool? _enabled;
		bool? _useScreenReaderPlaybackDevice;

		public bool? Enabled { get => _enabled; set => _enabled = value; }
		public bool? UseScreenReaderPlaybackDevice { get => _useScreenReaderPlaybackDevice; set => _useScreenReaderPlaybackDevice = value; }
	}

	public class ToggleScreenReaderAutoSpeechActionConfig
	{
		bool? _enabled;

		public bool? Enabled { get => _enabled; set => _enabled = value; }
	}

	public class ToggleScreenReaderPlaybackDeviceActionConfig
	{
		bool? _enabled;

		public bool? Enabled { get => _enabled; set => _enabled = value; }
	}

	public class TranslationConfiguration
	{
		string _stringId;
		string _text;

		public string StringId { get => _stringId; set => _stringId = value; }
		public string Text { get => _text; set => _text = value; }
	}
}
