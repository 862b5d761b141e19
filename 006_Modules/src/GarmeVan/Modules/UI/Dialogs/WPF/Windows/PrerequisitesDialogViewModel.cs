/*
 * Builds the data for the prerequisites dialog. It creates one item view model per prerequisite
 * that is not fulfilled, each holding a title id and a description id that are resolved on read.
 * It also supplies fixed, translated dialog texts and a 30-second auto-close duration.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Prerequisites;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    /// <summary>
    /// Holds only string ids; GetString resolves them each time Title or Description is read, using
    /// the options passed in by the parent.
    /// </summary>
    public class PrerequisitesDialogItemViewModel : GarmeVanWindowViewModelBase
    {
        private readonly string _descriptionId;
        private readonly string _titleId;

        public PrerequisitesDialogItemViewModel(IEnvironment environment, ILocalization localization, GetStringOptions stringOptions,
            string titleId, string descriptionId) : base(environment,
            localization, stringOptions)
        {
            _titleId = titleId;
            _descriptionId = descriptionId;
        }

        public string Title => GetString(_titleId);
        public string Description => GetString(_descriptionId);
    }

    public class PrerequisitesDialogViewModel : GarmeVanWindowViewModelBase
    {
        private bool _showProgressBar;

        public PrerequisitesDialogViewModel(IEnvironment environment, ILocalization localization, IPrerequisites prerequisites)
            : base(environment, localization, new GetStringOptions())
        {
            // The list is taken once here, so later changes in which prerequisites are fulfilled
            // are not reflected; every item receives this view model's stringOptions.
            Items = new ObservableCollection<PrerequisitesDialogItemViewModel>(prerequisites.All
                .Where(prerequisite => !prerequisite.IsFullfilled)
                .Select(prerequisite => new PrerequisitesDialogItemViewModel(environment, localization, stringOptions,
                    prerequisite.TitleStringId, prerequisite.FailureDescriptionStringId)));
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set
            {
                // The setter raises the change even when the value is unchanged, so bindings
                // refresh on every assignment.
                _showProgressBar = value;
                OnPropertyChanged(nameof(ShowProgressBar));
            }
        }


        public System.Windows.Duration AutoCloseTimeDuration =>
            new System.Windows.Duration(System.TimeSpan.FromSeconds(30));

        public string OkButtonText => Translate("$Modules/Dialogs:Button.Ok");

        public string Message => Translate("$Modules/Dialogs:Prerequisites.Message");

        public string Description => Translate("$Modules/Dialogs:Prerequisites.Description");

        public ObservableCollection<PrerequisitesDialogItemViewModel> Items { get; }
    }
}
