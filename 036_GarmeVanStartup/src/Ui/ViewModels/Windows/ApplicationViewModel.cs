/*
 * Window view model that holds four pages, a stack of modal dialogs and a counted busy spinner,
 * and decides which page is shown. The constructor builds the pages and starts a poll that loops
 * without end. The poll first waits under a spinner until site-remote auto-registration has
 * settled. After that, once a second, it calls TriggerRegistrationDataCheck. That check waits
 * until no spinner or dialog blocks the background, then on the UI dispatcher shows the
 * registration page while the client is unregistered. Page switches go through ShowPageAsync,
 * which hides the old page before showing the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DryIoc;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.SiteRemote;
using GarmeVan.Startup.Ui.ViewModels.Pages;

namespace GarmeVan.Startup.Ui.ViewModels.Windows;

public sealed class ApplicationViewModel : GarmeVanWindowViewModelBase
{
  private readonly IContainer container;

  private readonly ISiteRemote siteRemote;

  /// <summary>
  /// Open dialogs, most recent last; the last entry is the one on screen.
  /// </summary>
  private readonly List<DialogBaseViewModel> dialogStack = new();

  private DialogBaseViewModel currentDialog;

  private ApplicationPageViewModel currentPage;

  private List<ApplicationPageViewModel> pageViewModels;

  /// <summary>
  /// Number of live Spin scopes; the spinner shows while this is above zero.
  /// </summary>
  private int spinnerCounter;

  private SizeToContent sizeToContent = SizeToContent.Height;

  public ApplicationViewModel(IContainer container = null, ISiteRemote siteRemote = null, IEnvironment environment = null, ILocalization localization = null, GetStringOptions stringOptions = null)
      : base(environment, localization, stringOptions)
  {
    this.container = container;
    this.siteRemote = siteRemote;
    // Pages must exist before the poll starts, because UpdateCurrentPageAsync finds them by type
    // with First, which throws when none matches.
    this.PageViewModels.Add(this.CreatePage<MainViewModel>());
    this.PageViewModels.Add(this.CreatePage<RemoteClientRegistrationViewModel>());
    this.PageViewModels.Add(this.CreatePage<AutoStartSettingsViewModel>());
    this.PageViewModels.Add(this.CreatePage<LocalClientSettingsViewModel>());
    // Not awaited: the constructor returns at the first Task.Delay and the loop continues on later
    // continuations.
    this.PollAutoRegistrationAsync();
  }

  public SizeToContent SizeToContent
  {
    get => this.sizeToContent;

    set
    {
      this.sizeToContent = value;
      this.OnPropertyChanged(nameof(this.SizeToContent));
    }
  }

  public int ShowSpinnerCounter
  {
    get => this.spinnerCounter;

    set
    {
      // ShowSpinner and BlockBackground derive from the counter, so their change notices are
      // raised here too.
      this.spinnerCounter = value;
      this.OnPropertyChanged(nameof(this.ShowSpinnerCounter));
      this.OnPropertyChanged(nameof(this.ShowSpinner));
      this.OnPropertyChanged(nameof(this.DontShowSpinner));
      this.OnPropertyChanged(nameof(this.BlockBackground));
      this.OnPropertyChanged(nameof(this.DontBlockBackground));
    }
  }

  public bool DontShowSpinner => !this.ShowSpinner;

  public bool ShowSpinner => this.spinnerCounter > 0;

  public bool ShowDialog => this.currentDialog != null;

  public bool BlockBackground => this.ShowSpinner || this.ShowDialog;

  public bool DontBlockBackground => !this.BlockBackground;

  public ApplicationPageViewModel CurrentPageViewModel
  {
    get => this.currentPage;

    set
    {
      this.currentPage = value;
      this.OnPropertyChanged(nameof(this.CurrentPageViewModel));
    }
  }

  public MainViewModel MainViewModel => this.FindPageViewModel<MainViewModel>();

  public DialogBaseViewModel CurrentDialogViewModel
  {
    get => this.currentDialog;

    set
    {
      this.currentDialog = value;
      this.OnPropertyChanged(nameof(this.CurrentDialogViewModel));
      // An open dialog also blocks the background, so its dependents are notified as well.
      this.OnPropertyChanged(nameof(this.BlockBackground));
      this.OnPropertyChanged(nameof(this.DontBlockBackground));
      this.OnPropertyChanged(nameof(this.ShowDialog));
    }
  }

  public List<ApplicationPageViewModel> PageViewModels
  {
    get
    {
      if (this.pageViewModels == null)
      {
        this.pageViewModels = new List<ApplicationPageViewModel>();
      }

      return this.pageViewModels;
    }
  }

  public string WindowTitleString => this.GetString("App_Title", null);

  public string VersionString
  {
    get
    {
      return this.Expand($"%{WellKnownEnvironmentVariables.Version}%", null);
    }
  }

  public SpinnerDisposable Spin() => new SpinnerDisposable(this);

  private async Task PollAutoRegistrationAsync()
  {
    // The spinner stays on for the whole first loop, so TriggerRegistrationDataCheck cannot switch
    // pages until auto-registration settles.
    using (this.Spin())
    {
      while (true)
      {
        AutoRegistrationStatus status = null;
        try
        {
          // A failed read counts as null, which ends the wait, as does a missing siteRemote.
          status = this.siteRemote?.AutoRegistrationStatus;
        }
        catch (Exception)
        {
        }
        if (status == null)
          break;
        // With login data present and one failed attempt (FailedCount 1), the auto-registration is
        // deleted and polling continues a second later.
        if (status.LoginDataAvailable && status.FailedCount > 0)
          this.siteRemote.DeleteAutoregistration();
        // The wait ends only when there is neither login data nor a running registration.
        if (!status.LoginDataAvailable && !status.RegistrationRunning)
          break;
        await Task.Delay(TimeSpan.FromSeconds(1.0));
      }
    }

    while (true)
    {
      try
      {
        await this.TriggerRegistrationDataCheck();
      }
      catch (Exception)
      {
      }
      await Task.Delay(TimeSpan.FromSeconds(1.0));
    }
  }

  private async Task ShowPageAsync(ApplicationPageViewModel viewModel)
  {
    // A page not yet in the list is added so the First lookup below finds it.
    if (!this.PageViewModels.Contains(viewModel))
      this.PageViewModels.Add(viewModel);
    if (this.CurrentPageViewModel != null)
      await this.CurrentPageViewModel.OnHide();
    ApplicationPageViewModel pageViewModel = this.PageViewModels.First(ap => ap == viewModel);
    await pageViewModel.OnShow();
    this.CurrentPageViewModel = pageViewModel;
  }

  public async Task ChangePageViewModel<TViewModel>()
    where TViewModel : ApplicationPageViewModel
  {
    await this.ShowPageAsync(this.PageViewModels.First(ap => ap is TViewModel));
  }

  public TViewModel FindPageViewModel<TViewModel>()
    where TViewModel : ApplicationPageViewModel
  {
    return (TViewModel)this.PageViewModels.First(ap => ap is TViewModel);
  }

  private ApplicationPageViewModel CreatePage<TViewModel>()
    where TViewModel : ApplicationPageViewModel
  {
    // DryIoc builds the page with `this` supplied for any ApplicationViewModel parameter. Without
    // a container, or on a null result, the page needs a constructor taking this view model alone.
    TViewModel page = this.container != null
        ? ContainerTools.New<TViewModel>(this.container, Made.Of((FactoryMethodSelector)null, Parameters.Type<ApplicationViewModel>(Parameters.Of, _ => this), (PropertiesAndFieldsSelector)null, false), RegistrySharing.CloneButKeepCache)
        : default(TViewModel);
    if (page == null)
      page = (TViewModel)Activator.CreateInstance(typeof(TViewModel), new object[] { this });
    return page;
  }

  public async Task<TResult> DisplayDialog<TResult>(DialogBaseViewModel<TResult> viewModel)
  {
    this.dialogStack.Add(viewModel);
    this.CurrentDialogViewModel = viewModel;
    TResult result = await viewModel.GetResultAsync();
    // Closing a nested dialog brings back the one beneath it, or null once the stack is empty.
    this.dialogStack.Remove(viewModel);
    this.CurrentDialogViewModel = this.dialogStack.LastOrDefault();
    return result;
  }

  public async Task TriggerRegistrationDataCheck()
  {
    while (this.BlockBackground)
      await Task.Delay(TimeSpan.FromSeconds(1.0));
    // InvokeAsync yields an operation whose result is the update Task, so the first await gets
    // that Task and the second waits for the page change.
    await await Application.Current.Dispatcher.InvokeAsync(() => this.UpdateCurrentPageAsync());
  }

  private async Task UpdateCurrentPageAsync()
  {
    RemoteClientRegistrationViewModel registrationPage = this.FindPageViewModel<RemoteClientRegistrationViewModel>();
    MainViewModel mainPage = this.FindPageViewModel<MainViewModel>();
    // Rechecked on the dispatcher, since a spinner or dialog may have appeared after the wait
    // above ended.
    if (!this.DontBlockBackground)
      return;
    // A registered client keeps its current page, or gets the main page when none is shown yet. An
    // unregistered one is sent to the registration page.
    ApplicationPageViewModel targetPage = registrationPage.IsRegistered
        ? this.CurrentPageViewModel ?? mainPage
        : registrationPage;
    if (targetPage != this.CurrentPageViewModel)
      await this.ShowPageAsync(targetPage);
  }
}
