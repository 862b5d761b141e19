/*
 * Print dialog whose result carries whether printing is allowed; a close without a result is
 * replaced by one that refuses printing before the base close runs.
 */
namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using Contracts.Sessions;
    using Contracts.UI.Dialogs;
    using GarmeVan.Configuration;

    public class PrintDialog : Base.ResultDialog<PrintDialogResult>, IPrintDialog
    {
        private readonly PrintDialogSettings settings;

        public PrintDialog(ISessions sessions, GarmeVanConfig config, PrintDialogSettings settings) : base("usp-dialogs-printdialog", config)
        {
            // A null argument falls back to default settings, so Settings is never null.
            this.settings = settings ?? new PrintDialogSettings();

            BindToSession(sessions.Default);
        }

        public PrintDialogSettings Settings => settings;

        protected override void OnClose(ref PrintDialogResult result)
        {
            if (result == null)
            {
                result = new PrintDialogResult();

                result.AllowPrint = false;
            }

            base.OnClose(ref result);
        }
    }
}
