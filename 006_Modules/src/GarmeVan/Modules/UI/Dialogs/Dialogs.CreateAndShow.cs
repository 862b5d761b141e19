using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.UI.Dialogs.Electron;

namespace GarmeVan.Modules.UI.Dialogs
{
  public partial class Dialogs
  {
    public INoResultDialog CreateLoggingOutDialog() => Create<WPF.LoggingOut>();

    public INoResultDialog CreateIdleImminentDialog() => Create<WPF.IdleImminent>();

    public INoResultDialog CreateRemainingSessionTimeDialog() => Create<WPF.RemainingSessionTime>();

    public INoResultDialog CreatePrerequisitesDialog() => Create<WPF.PrerequisitesDialog>();

    public IDialog<DialogCloseResult> CreateHtmlDialog(HtmlDialogSettings settings) => Create<HtmlDialog, HtmlDialogSettings>(settings);

    public INoResultDialog CreateAccessibilityButton() => Create<AccessibilityButton>();

    public INoResultDialog ShowAccessibilityMenu(AccessibilityMenuDialogSettings settings = null)
    {
      var dialog = Create<AccessibilityMenu, AccessibilityMenuDialogSettings>(settings ?? new AccessibilityMenuDialogSettings());
      dialog.Show();
      return dialog;
    }

    public IMessageBox CreateMessageBox(MessageBoxSettings settings) => Create<WPF.MessageBox, MessageBoxSettings>(settings);

    public IPrintDialog CreatePrintDialog(PrintDialogSettings settings = null) => Create<PrintDialog, PrintDialogSettings>(settings ?? new PrintDialogSettings());

    public ILoginDialog CreateLoginDialog(LoginDialogSettings settings = null) => Create<Login, LoginDialogSettings>(settings ?? new LoginDialogSettings());

    public IUserLoginDialog CreateUserLoginDialog(LoginDialogSettings settings = null) => Create<UserLogin, LoginDialogSettings>(settings ?? new LoginDialogSettings());

    public IMenuDialog CreateMenuDialog(MenuDialogSettings settings) => Create<MenuDialog, MenuDialogSettings>(settings);

    public IPreloadableDialog CreateVirtualKeyboard() => Create<Electron.VirtualKeyboard>();

    public INoResultDialog CreateScreenReaderIntroductions() => Create<ScreenReaderIntroductions>();

    public void ShowTooManyWindows()
    {
      CreateMessageBox(new MessageBoxSettings
      {
        Title = "GarmeVan",
        Message = "@LocalizableStrings_TooManyWindows",
        Buttons = MessageBoxButtons.Ok,
        Icon = MessageBoxIcon.Forbidden
      }).Show();
    }

    public void ShowTooManyPrintJobs(int maxJobs) => ShowPrintLimit(PrintLimitKind.Jobs, maxJobs);

    public void ShowTooManyPrintPages(int maxPages) => ShowPrintLimit(PrintLimitKind.Pages, maxPages);

    public void ShowPrintingDisabled() => ShowPrintLimit(PrintLimitKind.Unavailable, 0);

    public void PreloadPrintJobManager() => Single<PrintJobManager>();

    public void ShowPrintJobManager() => Single<PrintJobManager>().Show();

    public void PreloadDownloadManager() => Single<DownloadManager>();

    public void ShowDownloadManager() => Single<DownloadManager>().Show();

    public void ShowFileManager() => Single<FileManager>().Show();

    public void ShowSplashScreen() => Single<WPF.SplashScreen>().Show();

    public void ShowAdministrationDialog() => Single<WPF.Administration>().Show();

    private void ShowPrintLimit(PrintLimitKind kind, int limit)
    {
      Create<PrintJobMessageBox, PrintLimitInfo>(new PrintLimitInfo { Type = kind, Limit = limit }).Show();
    }

    // The dialogs that exist once: the open one, else a new one.
    private TDialog Single<TDialog>() where TDialog : IDialog
    {
      lock (_dialogsLock)
      {
        var dialog = FindDialog<TDialog>();
        return dialog != null ? dialog : Create<TDialog>();
      }
    }
  }
}
