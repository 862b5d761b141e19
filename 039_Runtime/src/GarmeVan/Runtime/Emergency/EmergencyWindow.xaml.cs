/*
 * Shows a window covering the primary screen that explains the runtime's current emergency mode.
 * Its close requests are cancelled, and a user leaves or restarts only after a password dialog.
 * The constructor builds the view model, fills it from IRuntime.CurrentEmergencyMode, logs that
 * mode's message and only then binds it. For configuration and service-availability modes it
 * listens for content-service updates and restarts the runtime when one arrives. For stopped
 * internal services it polls them on a timer and clears the emergency mode once they run again.
 * Closing the window disposes the timer and the remote job handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Common.Module;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.SiteRemote;
using GarmeVan.WPF;
using GarmeVan.WPF.ViewModels;
using Constants = GarmeVan.Common.Constants;
using Container = DryIoc.Container;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Runtime.Emergency
{
	public sealed partial class EmergencyWindow
	{
		private readonly Container _container;
		private readonly ILocalization _localization;
		private readonly ILogger _logger;
		private readonly IRuntime _runtime;
		private readonly ISiteRemote _siteRemote;
		private readonly SiteRemoteJobHandler _siteRemoteJobHandler;
		/// <summary>
		/// Created only for InternalServicesStopped and null otherwise, hence the null-conditional
		/// dispose on close.
		/// </summary>
		private System.Timers.Timer _timer;
		private readonly EmergencyModeViewModel _viewModel;

		public EmergencyWindow(Container container, IRuntime runtime, ILocalization localization, ILogger logger, ISiteRemote siteRemote)
		{
			_runtime = runtime;
			_localization = localization;
			_logger = logger;
			_siteRemote = siteRemote;
			_container = container;
			_viewModel = new EmergencyModeViewModel(_localization);

			// rootGrid and the other named elements exist only after InitializeComponent, and
			// InitializeView reads rootGrid.
			lock (GlobalWpfLock.SyncRoot)
			{
				InitializeComponent();
			}

			TranslationHelper.Translate(_localization, this, new GetStringOptions { LanguageCode = Constants.LanguageCodeEnUs, LogWhenNotFound = false });

			// The window is placed and sized to the primary screen's full bounds.
			var screen = System.Windows.Forms.Screen.PrimaryScreen;

			DpiAwareLeft = screen.Bounds.Left;
			DpiAwareTop = screen.Bounds.Top;
			DpiAwareWidth = screen.Bounds.Width;
			DpiAwareHeight = screen.Bounds.Height;

			_siteRemoteJobHandler = new SiteRemoteJobHandler(container, logger);

			// The view model is filled before DataContext is set, so bindings first read the final
			// text and flags.
			InitializeView();
			InitializeEmergencyModes();
			InitializeOnCurrentEmergencyModeChanged();
			DataContext = _viewModel;
		}

		/// <summary>
		/// IncorrectConfiguration and ServicesNotAvailable wait for new configuration,
		/// InternalServicesStopped polls the services, and the other modes start neither.
		/// </summary>
		private void InitializeOnCurrentEmergencyModeChanged()
		{
			switch (_runtime.CurrentEmergencyMode)
            {
				case EmergencyMode.IncorrectConfiguration:
				case EmergencyMode.ServicesNotAvailable:
					AddConfigurationChangedHandlers();

					break;
				case EmergencyMode.InternalServicesStopped:
					TryStartEmergencyModeExitLogic();

					break;
			}
		}

		private void TryStartEmergencyModeExitLogic()
		{
			// One-shot timer: the first check runs after five minutes, and each failed check
			// re-arms it for one minute. Attempts therefore come at about 5, 6, 7 minutes and so
			// on, plus the time each check spends. Elapsed runs on a thread-pool thread, and each
			// check blocks for up to 60 seconds waiting for the services.
			_timer = new System.Timers.Timer
			{
				// Periodically attempt to exit the emergency mode 
				Interval = TimeSpan.FromMinutes(5).TotalMilliseconds,
			};

			_timer.AutoReset = false;
			_timer.Elapsed += (sender, args) =>
			{
				using (var controller = new GarmeVanServiceController())
				{
					if (controller.WaitForGarmeVanServicesRunning(true, TimeSpan.FromSeconds(60), null, null, CancellationToken.None))
					{
						// Clearing the mode ends the retry loop, because the timer is not started
						// again on this path.
						_runtime.CurrentEmergencyMode = EmergencyMode.None;

						return;
					}

					// Retry...
					_timer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
					_timer.Start();
				}
			};
			_timer.Start();
		}

		private void AddConfigurationChangedHandlers()
		{
			// A failed resolve is only logged. The window still opens, but no configuration update
			// will then trigger a restart.
			try
			{
				var contentService = _container.Resolve<IContentService>();

				contentService.ConfigurationChanged += ContentService_ConfigurationChanged;
				contentService.ContentUpdated += ContentService_ContentUpdated;
			}
			catch (Exception ex)
			{
				_logger.Error("Error while adding IContentService handlers. " + ex);
			}
		}

		private string GetString(string guid)
		{
			return _localization.GetString(guid, new GetStringOptions { LanguageCode = Constants.LanguageCodeEnUs, LogWhenNotFound = false });
		}

		private void InitializeView()
		{
			// Starting from the grid's own background means a mode with no case below keeps the
			// colour set in XAML.
			_viewModel.BackgroundBrush = rootGrid.Background;
			// Shows the mode's numeric value, so a mode whose underlying value is 3 becomes "#3".
			_viewModel.Code = $@"#{(int)_runtime.CurrentEmergencyMode}";

			switch (_runtime.CurrentEmergencyMode)
			{
				case EmergencyMode.IncorrectConfiguration:
					_viewModel.Description = GetString(@"emergency.config.desc");
					_viewModel.Title = GetString(@"emergency.config.title");
					_viewModel.Details = GetString(@"emergency.config.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Red);
					break;
				
				case EmergencyMode.ServicesNotAvailable:
					// Any {0} and {1} placeholders in the text become 0.
					_viewModel.Description = string.Format(GetString(@"emergency.svc.desc"), 0, 0);
					_viewModel.Title = GetString(@"emergency.svc.title");
					_viewModel.Details = GetString(@"emergency.svc.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Orange);
					break;
				
				case EmergencyMode.InternalServicesStopped:
					using (var controller = new GarmeVanServiceController())
					{
						// Reads the services that are not running right now. With none, the {0}
						// marker is removed. Otherwise it becomes, for services A and B, ": A,B.".
						var unRunningServices = controller.GetNotRunningServices().ToArray();
						if (unRunningServices.Length == 0)
							_viewModel.Description = GetString(@"emergency.unexpSvc.desc").Replace("{0}", string.Empty);
						else
							_viewModel.Description = GetString(@"emergency.unexpSvc.desc").Replace("{0}", ": " + string.Join(",", unRunningServices) + ".");
					}

					_viewModel.Title = GetString(@"emergency.unexpSvc.title");
					_viewModel.Details = GetString(@"emergency.unexpSvc.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Yellow);
					break;
				
				case EmergencyMode.RemoteClientStopped:
					// Each mode clears only the options it forbids, and the rest keep the view
					// model's default of true. The local administrator password is never cleared
					// here.
					_viewModel.AllowRemoteClientPassword = false;
					_viewModel.AllowMasterPassword = false;
					_viewModel.AllowRestart = false;
					_viewModel.Description = GetString(@"emergency.remote.desc");
					_viewModel.Title = GetString(@"emergency.remote.title");
					_viewModel.Details = GetString(@"emergency.remote.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Gray);
					break;

				case EmergencyMode.MissingCommandLineParameters:
					_viewModel.AllowRestart = false;
					_viewModel.Description = GetString(@"emergency.missingcmdline.desc");
					_viewModel.Title = GetString(@"emergency.missingcmdline.title");
					_viewModel.Details = GetString(@"emergency.missingcmdline.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Gray);
					break;

				case EmergencyMode.MajorConfigurationIssue:
					_viewModel.AllowRestart = false;
					_viewModel.Description = GetString(@"emergency.majorerror.desc");
					_viewModel.Title = GetString(@"emergency.majorerror.title");
					_viewModel.Details = GetString(@"emergency.majorerror.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Gray);
					break;

				case EmergencyMode.UnknownError:
					_viewModel.AllowRemoteClientPassword = false;
					_viewModel.AllowRestart = false;
					_viewModel.Description = GetString(@"emergency.unknown.desc");
					_viewModel.Title = GetString(@"emergency.unknown.title");
					_viewModel.Details = GetString(@"emergency.unknown.details");
					_viewModel.BackgroundBrush = new SolidColorBrush(Colors.Gray);
					break;
			}
		}

		private void InitializeEmergencyModes()
		{
			// The logged text is the key itself, not its translation. When services are listed,
			// their names are appended, giving for example "emergency.unexpSvc.next2: (A,B)".
			string errorMessage = null;

			switch (_runtime.CurrentEmergencyMode)
			{
				case EmergencyMode.IncorrectConfiguration:
					errorMessage = @"emergency.config.next";
					break;

				case EmergencyMode.ServicesNotAvailable:
					errorMessage = @"emergency.svc.next";
					break;

				case EmergencyMode.InternalServicesStopped:
					using (var controller = new GarmeVanServiceController())
					{
						var unRunningServices = controller.GetNotRunningServices().ToArray();
						if (unRunningServices.Length == 0)
							errorMessage = @"emergency.unexpSvc.next";
						else
							errorMessage = @"emergency.unexpSvc.next2: (" +
										   string.Join(",", unRunningServices) + @")";
					}
					break;

				case EmergencyMode.MissingCommandLineParameters:
					errorMessage = @"emergency.missingcmdline.next";
					break;

				case EmergencyMode.MajorConfigurationIssue:
					errorMessage = "emergency.majorerror.next";
					break;

				case EmergencyMode.RemoteClientStopped:
					errorMessage = @"emergency.remote.next";
					break;

				case EmergencyMode.UnknownError:
					errorMessage = @"emergency.unknown.next";
					break;

				case EmergencyMode.None:
					break;

				default:
					// Any mode value without its own case logs this fixed literal.
					errorMessage = @"Unknown emergency mode.";
					break;
			}

			_logger.Error(errorMessage, null, LogType.Program);
		}

		private void Window_OnClosing(object sender, CancelEventArgs e)
		{
			// Every close request is cancelled, so the buttons below, which go through
			// IRuntime.Exit, are the way out.
			e.Cancel = true;
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			if (!UnlockExitApplication("emergency.checkPasswordForExitApplicationTitle"))
				return;

			ExitApplication();
		}

		private void RestartButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (!UnlockExitApplication("emergency.checkPasswordForRestartTitle"))
                return;

			Restart();
		}

		/// <summary>
		/// Disables this window while the modal Password dialog is open and enables it again
		/// afterwards. A dialog result of false or null counts as refused. The key passed in
		/// selects the dialog's title text.
		/// </summary>
		private bool UnlockExitApplication(string guidPasswordObscuredText)
		{
			IsEnabled = false;

			var passwordWindow = new Password(_logger, _localization, _siteRemote, _viewModel, guidPasswordObscuredText)
			{
				Owner = this,
			};

			var result = passwordWindow.ShowDialog()
				?? false;

			IsEnabled = true;

			return result;
		}

		private void ExitApplication()
		{
			// Exits only this program and marks it as an error exit.
			_runtime.Exit(new ExitSettings
			{
				Reason = "EmergencyWindow - Menu exit",
				Target = ExitTarget.GarmeVan,
				Type = ExitType.Error
			});
		}

		/// <summary>
		/// A GarmeVan user account targets a Windows restart; any other account targets
		/// ServicesWithWindowsRestart. Auto start is removed in both cases.
		/// </summary>
		private void Restart()
		{
			_runtime.Exit(new ExitSettings
			{
				Reason = "EmergencyWindow - Menu exit",
				Target = _runtime.IsGarmeVanUser ? ExitTarget.Windows : ExitTarget.ServicesWithWindowsRestart,
				Type = ExitType.Normal,
				RemoveAutoStart = true,
			});
		}

		private void EmergencyWindow_OnClosed(object sender, EventArgs e)
		{
			// Disposing the timer stops any pending retry once the window has closed.
			_timer?.Dispose();
			_siteRemoteJobHandler?.Dispose();
		}

		private void ShowDetails_OnClick(object sender, RoutedEventArgs e)
		{
			// Details are only ever expanded here; nothing in this window collapses them again.
			_viewModel.IsDetailsExpanded = true;
		}

		/// <summary>
		/// Both content-service events log and restart the runtime in the same way, and their
		/// arguments are ignored.
		/// </summary>
		private void ContentService_ConfigurationChanged(string message)
		{
			_logger.Info(@"External configuration update, restart required.");
			_runtime.Restart(@"External configuration update");
		}

		private void ContentService_ContentUpdated(ConfigurationResult[] results, bool restartRequired)
        {
			_logger.Info(@"External configuration update, restart required.");
			_runtime.Restart(@"External configuration update");
		}
	}
}
