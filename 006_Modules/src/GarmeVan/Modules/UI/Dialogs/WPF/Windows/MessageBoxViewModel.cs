/*
 * Exposes one message box's settings to WPF bindings. The title, message, details and button
 * captions go through Translate with the settings' AdditionalSettings. The button, icon and
 * default-button flags are read from the current settings object on each access. The settings come
 * from the constructor and can be swapped later by UpdateSettings, which also recomputes whether
 * the auto-close progress bar shows and tells bindings to refresh.
 */
using System;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    public class MessageBoxViewModel : GarmeVanWindowViewModelBase
    {
        private MessageBoxSettings _messageBoxSettings;
        private bool _showProgressBar;

        public MessageBoxViewModel(
            IEnvironment environment = null,
            ILocalization localization = null,
            MessageBoxSettings settings = null) :
            base(environment, localization)
        {
            _messageBoxSettings = settings;

            // The countdown bar shows only for a positive timeout; zero or a negative value leaves
            // it hidden.
            _showProgressBar = settings.AutomaticCloseTimeoutInSeconds > 0;
        }

        internal void UpdateSettings(MessageBoxSettings parameters)
        {
            _messageBoxSettings = parameters;
            _showProgressBar = parameters.AutomaticCloseTimeoutInSeconds > 0;

            // An empty property name is the INotifyPropertyChanged convention for all properties
            // changed, so every settings-derived binding re-reads its value after the swap.
            OnPropertyChanged(string.Empty);
        }



        public string Title =>
            Translate(_messageBoxSettings.Title, _messageBoxSettings.AdditionalSettings);

        public string Message =>
            Translate(_messageBoxSettings.Message, _messageBoxSettings.AdditionalSettings);

        public string Details =>
            Translate(_messageBoxSettings.Details, _messageBoxSettings.AdditionalSettings);

        /// <summary>
        /// A caption is produced only when the button's flag is set: the custom replacement wins,
        /// otherwise the default resource key is used, and an absent button passes null to
        /// Translate.
        /// </summary>
        public string OkButtonText =>
            Translate((_messageBoxSettings.Buttons & MessageBoxButtons.Ok) == MessageBoxButtons.Ok ? _messageBoxSettings.OkButtonStringReplacement ?? "$Modules/Dialogs:Button.Ok" : null,
                _messageBoxSettings.AdditionalSettings);


        public string CancelButtonText =>
            Translate((_messageBoxSettings.Buttons & MessageBoxButtons.Cancel) == MessageBoxButtons.Cancel ? _messageBoxSettings.CancelButtonStringReplacement ?? "$Modules/Dialogs:Button.Cancel" : null,
                _messageBoxSettings.AdditionalSettings);

        public string YesButtonText =>
            Translate((_messageBoxSettings.Buttons & MessageBoxButtons.Yes) == MessageBoxButtons.Yes ? _messageBoxSettings.YesButtonStringReplacement ?? "$Modules/Dialogs:Button.Yes" : null,
                _messageBoxSettings.AdditionalSettings);

        public string NoButtonText =>
            Translate((_messageBoxSettings.Buttons & MessageBoxButtons.No) == MessageBoxButtons.No ? _messageBoxSettings.NoButtonStringReplacement ?? "$Modules/Dialogs:Button.No" : null,
                _messageBoxSettings.AdditionalSettings);



        /// <summary>
        /// All icon flags compare the same Icon value, so at most one of them is true.
        /// </summary>
        public bool ShowWindowIcon => _messageBoxSettings.Icon == MessageBoxIcon.Window;
        public bool ShowForbiddenIcon => _messageBoxSettings.Icon == MessageBoxIcon.Forbidden;
        public bool ShowErrorIcon => _messageBoxSettings.Icon == MessageBoxIcon.Error;
        public bool ShowQuestionIcon => _messageBoxSettings.Icon == MessageBoxIcon.Question;
        public bool ShowWarningIcon => _messageBoxSettings.Icon == MessageBoxIcon.Warning;

        /// <summary>
        /// The default flags form a chain in which each defers only to the next: Ok to Yes, Yes to
        /// No, No to Cancel, and Cancel is default whenever present. For Yes|No, No is default and
        /// Yes is not.
        /// </summary>
        public bool OkButtonIsDefault => HasOkButton && !YesButtonIsDefault;
        public bool CancelButtonIsDefault => HasCancelButton;
        public bool YesButtonIsDefault => HasYesButton && !NoButtonIsDefault;
        public bool NoButtonIsDefault => HasNoButton && !CancelButtonIsDefault;


        /// <summary>
        /// Comparing the masked value to the flag itself tests one bit, so combined values such as
        /// Yes|No report each button separately.
        /// </summary>
        public bool HasOkButton => (_messageBoxSettings.Buttons & MessageBoxButtons.Ok) == MessageBoxButtons.Ok;
        public bool HasCancelButton => (_messageBoxSettings.Buttons & MessageBoxButtons.Cancel) == MessageBoxButtons.Cancel;
        public bool HasYesButton => (_messageBoxSettings.Buttons & MessageBoxButtons.Yes) == MessageBoxButtons.Yes;
        public bool HasNoButton => (_messageBoxSettings.Buttons & MessageBoxButtons.No) == MessageBoxButtons.No;



        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set
            {
                _showProgressBar = value;
                OnPropertyChanged(nameof(ShowProgressBar));
            }
        }

        public bool TopMost => _messageBoxSettings.TopMost;

        /// <summary>
        /// Built from the same timeout as the bar flag; a zero timeout gives a zero-length
        /// duration.
        /// </summary>
        public System.Windows.Duration AutoCloseTimeDuration => new System.Windows.Duration(TimeSpan.FromSeconds(_messageBoxSettings.AutomaticCloseTimeoutInSeconds));
    }
}
