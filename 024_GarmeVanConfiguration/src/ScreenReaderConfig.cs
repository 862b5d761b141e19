/*
 * Plain property bag for screen reader settings: feature switches, four highlighter
 * configurations, keyboard and playback device options, shortcuts, text replacements and a voice
 * preference. It has no constructor, so until assigned, booleans start false, numbers zero and
 * references, arrays included, null.
 */
namespace GarmeVan.Configuration
{
    public class ScreenReaderConfig
    {
        public bool AllowAutoReadMode { get; set; }

        public bool AllowFocusDetection { get; set; }

        public bool AllowSelectElementOnClick { get; set; }

        public bool AllowSpeakPressedKeys { get; set; }

        public bool AllowSpeech { get; set; }

        public bool AllowVirtualKeyboardSelection { get; set; }

        public bool AutoJumpToSpeakableOnFocusChange { get; set; }

        public bool AutomaticallySelectPlaybackDeviceWhenActivated { get; set; }

        public bool AutoMoveSystemFocus { get; set; }

        /// <summary>
        /// CurrentHighlighter and its WhenFocused variant, like the two focus highlighters below
        /// and TextRangeHighlighter, all share the ScreenReaderHighlighterConfig type.
        /// </summary>
        public ScreenReaderHighlighterConfig CurrentHighlighter { get; set; }

        public ScreenReaderHighlighterConfig CurrentHighlighterWhenFocused { get; set; }

        /// <summary>
        /// Held as plain text; this class neither compiles nor validates the pattern.
        /// </summary>
        public string DefaultPlaybackDeviceRegex { get; set; }

        public ScreenReaderHighlighterConfig FocusHighlighter { get; set; }

        public ScreenReaderHighlighterConfig FocusHighlighterWhenCurrent { get; set; }

        public bool ForceUseGarmeVanLanguage { get; set; }

        public ScreenReaderIntroductionConfig IntroductionDialog { get; set; }

        public string[] KeyboardDeviceIdentifiers { get; set; }

        public ScreenReaderKeyboardShortcut[] KeyboardShortcuts { get; set; }

        /// <summary>
        /// Times here are seconds held as double, so fractions such as 0.5 are allowed.
        /// </summary>
        public double MaxAutoReadPauseInSeconds { get; set; }

        public bool MoveMagnifierWithFocus { get; set; }

        public bool PlaySoundInsteadOfPause { get; set; }

        public bool ReportFocusedElementPropertyChanges { get; set; }

        public double ReSpeakWaitTimeInSeconds { get; set; }

        public VirtualKey ScreenReaderKey { get; set; }

        public string StartSoundFilePath { get; set; }

        public string StopSoundFilePath { get; set; }

        public ScreenReaderHighlighterConfig TextRangeHighlighter { get; set; }

        public ScreenReaderTextReplacement[] TextReplacements { get; set; }

        public ScreenReaderType Type { get; set; }

        public bool UseDetailedAutomationElements { get; set; }

        public bool UseKeyboardShortcuts { get; set; }

        public ScreenReaderVoiceGender VoiceGenderPreference { get; set; }
    }
}
