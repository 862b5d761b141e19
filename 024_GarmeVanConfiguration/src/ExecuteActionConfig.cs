namespace GarmeVan.Configuration
{
    /// <summary>
    /// Configuration of an executable action.
    /// </summary>
    public class ExecuteActionConfig
    {
        /// <summary>
        /// Gets or sets the name of the action.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the title to display as action item header.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Gets or sets a flag, which advices GarmeVan to show the title as action item header.
        /// </summary>
        public bool? ShowTitle { get; set; }

        /// <summary>
        /// Gets or sets the path to a file which contains an icon for this action.
        /// </summary>
        public string? IconFilePath { get; set; }

        /// <summary>
        /// Gets or sets a flag which advises GarmeVan to use a smart icon.
        /// </summary>
        public bool? UseSmartIcon { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ChangeColorFilter" action.
        /// </summary>
        public ChangeColorFilterActionConfig? ChangeColorFilter { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ChangePlaybackDevice" action.
        /// </summary>
        public ChangePlaybackDeviceActionConfig? ChangePlaybackDevice { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ChangeScreenReaderSpeed" action.
        /// </summary>
        public ChangeScreenReaderSpeedActionConfig? ChangeScreenReaderSpeed { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ChangeVolume" action.
        /// </summary>
        public ChangeVolumeActionConfig? ChangeVolume { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "DisplayAdministrationDialog" action.
        /// </summary>
        public DisplayAdministrationDialogConfig? DisplayAdministrationDialog { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ExecuteScript" action.
        /// </summary>
        public ExecuteScriptActionConfig? ExecuteScript { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ExitGarmeVan" action.
        /// </summary>
        public ExitGarmeVanActionConfig? ExitGarmeVan { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "InvokeScreenReaderElement" action.
        /// </summary>
        public InvokeScreenReaderElementActionConfig? InvokeScreenReaderElement { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "LogoutGarmeVan" action.
        /// </summary>
        public LogoutGarmeVanActionConfig? LogoutGarmeVan { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "LogoutUser" action.
        /// </summary>
        public LogoutUserActionConfig? LogoutUser { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "Menu" action.
        /// </summary>
        public MenuActionConfig? Menu { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "Navigate" action.
        /// </summary>
        public NavigateActionConfig? Navigate { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "RestartMachine" action.
        /// </summary>
        public RestartMachineActionConfig? RestartMachine { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "RestartGarmeVan" action.
        /// </summary>
        public RestartGarmeVanActionConfig? RestartGarmeVan { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "SelectScreenReaderElement" action.
        /// </summary>
        public SelectScreenReaderElementActionConfig? SelectScreenReaderElement { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ShowDialog" action.
        /// </summary>
        public ShowDialogActionConfig? ShowDialog { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ShowFileManager" action.
        /// </summary>
        public ShowFileManagerActionConfig? ShowFileManager { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ShowWebPage" action.
        /// </summary>
        public ShowWebPageActionConfig? ShowWebPage { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ShutdownMachine" action.
        /// </summary>
        public ShutdownMachineActionConfig? ShutdownMachine { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "SpeakScreenReaderElement" action.
        /// </summary>
        public SpeakScreenReaderElementActionConfig? SpeakScreenReaderElement { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "StartApplication" action.
        /// </summary>
        public StartApplicationActionConfig? StartApplication { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "StopScreenReaderSpeech" action.
        /// </summary>
        public StopScreenReaderSpeechActionConfig? StopScreenReaderSpeech { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "SynthesizeKeys" action.
        /// </summary>
        public SynthesizeKeysActionConfig? SynthesizeKeys { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ToggleAccessibilityMenuVisibility" action.
        /// </summary>
        public ToggleAccessibilityMenuVisibilityActionConfig? ToggleAccessibilityMenuVisibility { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ToggleMagnification" action.
        /// </summary>
        public ToggleMagnificationActionConfig? ToggleMagnification { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ToggleScreenReader" action.
        /// </summary>
        public ToggleScreenReaderActionConfig? ToggleScreenReader { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ToggleScreenReaderAutoSpeech" action.
        /// </summary>
        public ToggleScreenReaderAutoSpeechActionConfig? ToggleScreenReaderAutoSpeech { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ToggleScreenReaderPlaybackDevice" action.
        /// </summary>
        public ToggleScreenReaderPlaybackDeviceActionConfig? ToggleScreenReaderPlaybackDevice { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the "ToggleVirtualKeyboard" action.
        /// </summary>
        public ToggleVirtualKeyboardActionConfig? ToggleVirtualKeyboard { get; set; }
    }
}
