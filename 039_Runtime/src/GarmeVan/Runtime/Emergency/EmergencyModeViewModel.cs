/*
 * Holds the text, colours, permission flags and details-expanded state that the emergency screen
 * binds to, and raises a change notification from every setter so bound controls refresh. Label
 * text is looked up through the injected localization service, always in US English with
 * missing-key logging turned off. EmergencyWindow fills the remaining properties from the current
 * emergency mode before it binds this object.
 */
using System.Windows.Media;

using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.WPF.ViewModels;
using Constants = GarmeVan.Common.Constants;

namespace GarmeVan.Runtime.Emergency
{
	public sealed class EmergencyModeViewModel : ViewModelBase
	{
		private bool showDetails;
		private readonly ILocalization _localization;
		/// <summary>
		/// All four permission flags start true, so every option is offered until a caller clears
		/// it.
		/// </summary>
		private bool _allowLocalAdministratorPassword = true;
		private bool _allowMasterPassword = true;
		private bool _allowRemoteClientPassword = true;
		private bool _allowRestart = true;

		/// <summary>
		/// Until a caller sets them, the text properties show their own names, so Title reads
		/// "Title".
		/// </summary>
		private string _description = nameof(Description);
		private string _title = nameof(Title);
		private string _details = nameof(Details);
		private string _code = nameof(Code);
		/// <summary>
		/// Default background until a caller assigns another brush.
		/// </summary>
		private Brush _backgroundBrush = new SolidColorBrush(Color.FromRgb(0xff, 0x77, 0x33));

		public EmergencyModeViewModel(ILocalization localization)
		{
			_localization = localization;
		}

		public string DetailsLabelText => GetString(@"emergency.ShowDetails");

		public bool AllowLocalAdministratorPassword
		{
			get => _allowLocalAdministratorPassword;
			set
			{
				// Setters notify even when the value is unchanged, because no equality check is
				// made.
				_allowLocalAdministratorPassword = value;
				OnPropertyChanged(nameof(AllowLocalAdministratorPassword));
			}
		}

		public bool AllowMasterPassword
		{
			get => _allowMasterPassword;
			set
			{
				_allowMasterPassword = value;
				OnPropertyChanged(nameof(AllowMasterPassword));
			}
		}

		public bool AllowRemoteClientPassword
		{
			get => _allowRemoteClientPassword;
			set
			{
				_allowRemoteClientPassword = value;
				OnPropertyChanged(nameof(AllowRemoteClientPassword));
			}
		}

		public bool AllowRestart
		{
			get => _allowRestart;
			set
			{
				_allowRestart = value;
				OnPropertyChanged(nameof(AllowRestart));
			}
		}

		public string Description
		{
			get => _description;
			set
			{
				_description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public string Title
		{
			get => _title;
			set
			{
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		public string Details
		{
			get => _details;
			set
			{
				_details = value;
				OnPropertyChanged(nameof(Details));
			}
		}

		public string Code
		{
			get => _code;
			set
			{
				_code = value;
				OnPropertyChanged(nameof(Code));
			}
		}

		public Brush BackgroundBrush
		{
			get => _backgroundBrush;
			set
			{
				_backgroundBrush = value;
				OnPropertyChanged(nameof(BackgroundBrush));
			}
		}

		public bool IsDetailsExpanded
		{
			get => showDetails;
			set
			{
				showDetails = value;
				// IsNotDetailsExpanded is derived from the same field and has no setter, so it
				// would never refresh unless it is raised here too.
				OnPropertyChanged(nameof(IsNotDetailsExpanded));
				OnPropertyChanged(nameof(IsDetailsExpanded));
			}
		}

		public bool IsNotDetailsExpanded => !showDetails;

		public string Hint => GetString(@"emergency.BottomRightText");

		/// <summary>
		/// Uses the same lookup settings as the window: US English text and no log entry for a
		/// missing key.
		/// </summary>
		private string GetString(string guid)
		{
			return _localization.GetString(guid, new GetStringOptions { LanguageCode = Constants.LanguageCodeEnUs, LogWhenNotFound = false });
		}
	}
}
