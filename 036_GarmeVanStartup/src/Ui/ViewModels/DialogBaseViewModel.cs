using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Startup.Ui.ViewModels
{
	/// <summary>A dialog shown over the current page by <c>ApplicationViewModel.DisplayDialog</c>.</summary>
	public abstract class DialogBaseViewModel : GarmeVanWindowViewModelBase
	{
		private readonly string title;
		protected readonly ILogger logger;

		protected DialogBaseViewModel(string title, IEnvironment environment, ILocalization localization, ILogger logger, GetStringOptions stringOptions)
			: base(environment, localization, stringOptions)
		{
			this.title = title;
			this.logger = logger;
		}

		public virtual string Title => title;

		public string IconFileName => GetIconFileName();

		protected virtual string GetIconFileName() => null;
	}

	/// <summary>A dialog that ends with a result of type <typeparamref name="TResult"/>.</summary>
	public abstract class DialogBaseViewModel<TResult> : DialogBaseViewModel
	{
		private readonly TaskCompletionSource<TResult> result = new TaskCompletionSource<TResult>();

		protected DialogBaseViewModel(string title, IEnvironment environment, ILocalization localization, ILogger logger, GetStringOptions stringOptions)
			: base(title, environment, localization, logger, stringOptions)
		{
		}

		protected void CompleteWith(TResult value) => result.TrySetResult(value);

		public Task<TResult> GetResultAsync() => result.Task;
	}
}
