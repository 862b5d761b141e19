/*
 * Defines plain data holders for screen reader settings: an introduction section that carries a
 * list of per-language texts, keyboard shortcut entries that pair keys with actions, and
 * pattern-to-replacement text rules. Every property just stores into or returns its backing field
 * with no validation, and arrays are handed back as the same stored instance.
 */
namespace GarmeVan.Configuration
{
    public class ScreenReaderIntroductionConfig
	{
        #region Fields (4)

        private string alternativeDialogUrl;
        /// <summary>
        /// Enabled and the other bool flags start false, so a new introduction is off until
        /// something sets it.
        /// </summary>
        private bool enabled;
        private bool setGarmeVanLanguageOnTextSelection;
        /// <summary>
        /// Texts is null until assigned; each entry links a Language string to its Text and a
        /// length, and nothing here checks that languages are unique.
        /// </summary>
        private ScreenReaderIntroductionTextConfig[] texts;

        #endregion Fields

        #region Properties (4)

        public string AlternativeDialogUrl
        {
            get { return this.alternativeDialogUrl; }
            set { this.alternativeDialogUrl = value; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public bool SetGarmeVanLanguageOnTextSelection
        {
            get { return this.setGarmeVanLanguageOnTextSelection; }
            set { this.setGarmeVanLanguageOnTextSelection = value; }
        }

        public ScreenReaderIntroductionTextConfig[] Texts
        {
            get { return this.texts; }
            set { this.texts = value; }
        }

        #endregion Properties
    }

    public class ScreenReaderIntroductionTextConfig
    {
        #region Fields (3)

        private string language;
        /// <summary>
        /// Starts at 0.0 and accepts any double, negative or NaN included, since the setter does no
        /// range check.
        /// </summary>
        private double lengthInSeconds;
        private string text;

        #endregion Fields

        #region Properties (3)

        public string Language
        {
            get { return this.language; }
            set { this.language = value; }
        }

        public double LengthInSeconds
        {
            get { return this.lengthInSeconds; }
            set { this.lengthInSeconds = value; }
        }

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        #endregion Properties
    }

    public class ScreenReaderKeyboardShortcut
	{
        #region Fields (6)

        private ExecuteActionConfig[] actions;
        private string[] deviceIdentifiers;
        private bool eatAllKeys;
        /// <summary>
        /// Keys, DeviceIdentifiers and Actions are independent arrays; nothing here ties their
        /// lengths or order together or rejects null entries.
        /// </summary>
        private VirtualKey[] keys;
        private bool needsScreenReaderKey;
        /// <summary>
        /// Nullable so three states stay apart: null when never set, true or false when given; a
        /// reader must treat null separately from false.
        /// </summary>
        private bool? requiresScreenReaderActive;

        #endregion Fields

        #region Properties (6)

        public ExecuteActionConfig[] Actions
        {
            get { return this.actions; }
            set { this.actions = value; }
        }

        public string[] DeviceIdentifiers
        {
            get { return this.deviceIdentifiers; }
            set { this.deviceIdentifiers = value; }
        }

        public bool EatAllKeys
        {
            get { return this.eatAllKeys; }
            set { this.eatAllKeys = value; }
        }

        public VirtualKey[] Keys
        {
            get { return this.keys; }
            set { this.keys = value; }
        }

        public bool NeedsScreenReaderKey
        {
            get { return this.needsScreenReaderKey; }
            set { this.needsScreenReaderKey = value; }
        }

        public bool? RequiresScreenReaderActive
        {
            get { return this.requiresScreenReaderActive; }
            set { this.requiresScreenReaderActive = value; }
        }

        #endregion Properties
    }

    public class ScreenReaderTextReplacement
	{
        #region Fields (3)

        /// <summary>
        /// IgnoreCase defaults to false, while Pattern and Replacement default to null and neither
        /// string is checked here.
        /// </summary>
        private bool ignoreCase;
        private string pattern;
        private string replacement;

        #endregion Fields

        #region Properties (3)

        public bool IgnoreCase
        {
            get { return this.ignoreCase; }
            set { this.ignoreCase = value; }
        }

        public string Pattern
        {
            get { return this.pattern; }
            set { this.pattern = value; }
        }

        public string Replacement
        {
            get { return this.replacement; }
            set { this.replacement = value; }
        }

        #endregion Properties
    }
}
