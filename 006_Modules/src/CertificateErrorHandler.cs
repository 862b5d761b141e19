/*
 * Shows a certificate-error dialog for the URL's host as soon as the handler is built, and exposes
 * the outcome through Task as Allowed, Forbidden or Cancelled. The log prefix combines the given
 * prefix, the URL after BrowserHelper strips privacy data, and the host. Cancel sets a flag under
 * the same lock that Run checks, then closes the dialog, so a dialog result that arrives
 * afterwards is reported as Cancelled and nothing is logged.
 */
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using System;
using System.Threading.Tasks;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

internal sealed class CertificateErrorHandler
{
    private readonly ILogger logger;
    private readonly IMessageBox messageBox;
    private readonly object gate = new object();
    private bool cancelled;
    private readonly Task<CertificateDecision> task;

    public CertificateErrorHandler(string originalUrl, string certificateErrorPrefix, IBrowserHelper browserHelper, IDialogs dialogs, ILogger logger)
    {
        this.logger = logger;
        var uri = new Uri(originalUrl);
        this.messageBox = dialogs.CreateCertificateErrorDialog(uri.Host, certificateErrorPrefix);
        var url = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(originalUrl);
        // Run starts here, so the dialog is shown during construction and messageBox must already
        // be assigned above; the parameter named certificateErrorPrefix receives this whole
        // combined log prefix.
        this.task = Run($"{certificateErrorPrefix} {url} {uri.Host} ");
    }

    public Task<CertificateDecision> Task => this.task;

    private async Task<CertificateDecision> Run(string certificateErrorPrefix)
    {
        var dialogCloseResult = await this.messageBox.Show();
        var confirmed = (dialogCloseResult == DialogCloseResult.Yes);
        lock (gate)
        {
            if (cancelled) return CertificateDecision.Cancelled;
            if (confirmed)
            {
                logger.Warn($"{certificateErrorPrefix} Certificate error CONFIRMED.", type: LogType.URL);
                return CertificateDecision.Allowed;
            }
            else
            {
                logger.Warn($"{certificateErrorPrefix} Certificate error DENIED.", type: LogType.URL);
                return CertificateDecision.Forbidden;
            }
        }
    }

    public void Cancel()
    {
        lock (gate)
        {
            cancelled = true;
        }
        this.messageBox.Close();
    }
}
