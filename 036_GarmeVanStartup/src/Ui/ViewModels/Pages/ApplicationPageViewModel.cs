/*
 * Base class for pages of the startup application window, giving subclasses a logger, the owning
 * ApplicationViewModel and localized strings.
 */
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.Startup.Ui.ViewModels.Windows;

namespace GarmeVan.Startup.Ui.ViewModels.Pages
{
	public abstract class ApplicationPageViewModel : GarmeVanWindowViewModelBase
	{
		protected readonly ILogger Logger;
		protected ApplicationViewModel Application;

		public ApplicationPageViewModel(ApplicationViewModel applicationViewModel = null, IEnvironment environment = null, ILocalization localization = null, ILogger logger = null, GetStringOptions stringOptions = null)
		: base(environment, localization, stringOptions)
		{
			this.Application = applicationViewModel;
			this.Logger = logger;
		}

		/// <summary>
		/// Overridable hooks run when the page is shown or hidden. Both default to an already
		/// completed task, so subclasses override only the hooks they need.
		/// </summary>
		public virtual Task OnShow()
		{
			return Task.CompletedTask;
		}

		public virtual Task OnHide()
		{
			return Task.CompletedTask;
		}
	}
}
