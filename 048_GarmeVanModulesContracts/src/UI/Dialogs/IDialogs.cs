/*
 * Central dialog service exposed over JsonRPC. It raises Created and Closed events, looks dialogs
 * up by id or by type, and builds or shows the kinds of dialog these contracts define. Create
 * methods return a dialog object, which the caller uses to show the dialog and to await its
 * result. Show methods return nothing, so the caller keeps no handle to those dialogs. The four
 * enum attributes list the enums these dialogs use for the JavaScript proxy.
 */
using JsonRPC;

using GarmeVan.Modules.Contracts.Printers;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(MessageBoxButtons))]
    [RPCIncludeEnumInJavaScriptProxy(typeof(MessageBoxIcon))]
    [RPCIncludeEnumInJavaScriptProxy(typeof(DialogCloseResult))]
    [RPCIncludeEnumInJavaScriptProxy(typeof(PrintRangeType))]
    public interface IDialogs
    {
        [RPC(CacheType = CacheType.Never)]
        event DialogEventHandler Created;

        [RPC(CacheType = CacheType.Never)]
        event DialogEventHandler Closed;

        [RPC(CacheType = CacheType.Never)]
        IDialog FindById(string id);

        /// <summary>
        /// FindDialog is generic and carries no RPC attribute, unlike FindById. Its type argument
        /// must implement IDialog.
        /// </summary>
        TDialog FindDialog<TDialog>() where TDialog : IDialog;

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog CreateLoggingOutDialog();

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog CreateIdleImminentDialog();

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog CreateRemainingSessionTimeDialog();

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog CreatePrerequisitesDialog();

        [RPC(CacheType = CacheType.Never)]
        IDialog<DialogCloseResult> CreateHtmlDialog(HtmlDialogSettings settings);

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog CreateAccessibilityButton();

        /// <summary>
        /// This method also has no RPC attribute. Its settings argument defaults to null, and it
        /// returns an INoResultDialog.
        /// </summary>
        INoResultDialog ShowAccessibilityMenu(AccessibilityMenuDialogSettings settings = null);

        [RPC(CacheType = CacheType.Never)]
        IMessageBox CreateMessageBox(MessageBoxSettings settings);

        /// <summary>
        /// Returns the same IMessageBox type as CreateMessageBox, but is built from a host and an
        /// error text instead of MessageBoxSettings.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        IMessageBox CreateCertificateErrorDialog(string host, string error);

        [RPC(CacheType = CacheType.Never)]
        IPrintDialog CreatePrintDialog(PrintDialogSettings settings = null);

        /// <summary>
        /// CreateLoginDialog and CreateUserLoginDialog take the same LoginDialogSettings, null by
        /// default. They return different dialog types with different result types.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        ILoginDialog CreateLoginDialog(LoginDialogSettings settings = null);

        [RPC(CacheType = CacheType.Never)]
        IUserLoginDialog CreateUserLoginDialog(LoginDialogSettings settings = null);

        [RPC(CacheType = CacheType.Never)]
        void ShowForbidden(string text, string reasonDetails = null);

        [RPC(CacheType = CacheType.Never)]
        IMenuDialog CreateMenuDialog(MenuDialogSettings settings);

        /// <summary>
        /// This is the only factory returning IPreloadableDialog, which adds ForcePreload to a
        /// no-result dialog.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        IPreloadableDialog CreateVirtualKeyboard();

        [RPC(CacheType = CacheType.Never)]
        void ShowTooManyWindows();

        [RPC(CacheType = CacheType.Never)]
        void ShowWindowBlocked(string windowTitle);

        [RPC(CacheType = CacheType.Never)]
        void ShowTooManyPrintJobs(int maxJobs);

        [RPC(CacheType = CacheType.Never)]
        void ShowTooManyPrintPages(int maxPages);

        [RPC(CacheType = CacheType.Never)]
        void ShowPrintingDisabled();

        /// <summary>
        /// The print job manager and the download manager each have a Preload method and a Show
        /// method. None of these four methods returns a handle.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        void PreloadPrintJobManager();

        [RPC(CacheType = CacheType.Never)]
        void ShowPrintJobManager();

        [RPC(CacheType = CacheType.Never)]
        void ShowSplashScreen();

        [RPC(CacheType = CacheType.Never)]
        void ShowAdministrationDialog();

        [RPC(CacheType = CacheType.Never)]
        void PreloadDownloadManager();

        [RPC(CacheType = CacheType.Never)]
        void ShowDownloadManager();

        [RPC(CacheType = CacheType.Never)]
        void ShowFileManager();

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog CreateScreenReaderIntroductions();

        [RPC(CacheType = CacheType.Never)]
        INoResultDialog FindScreenReaderIntroductions();

        [RPC(CacheType = CacheType.Never)]
        void ShowPrinterErrorStates(IPrinter printer, PrintQueueStatus errorStatus);

        [RPC(CacheType = CacheType.Never)]
        void ShowTestDialog();

        /// <summary>
        /// Current is marked CacheType.Constant, whereas the lookup and factory methods are marked
        /// Never.
        /// </summary>
        [RPC(CacheType = CacheType.Constant)]
        IDialog Current { get; }
    }
}
