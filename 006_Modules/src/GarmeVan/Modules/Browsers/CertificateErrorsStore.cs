/*
 * Decides what a browser does after a certificate error on a navigation. Internal scheme URLs and
 * trusted hosts return null at once. In ignore mode, the error is logged once per host and null is
 * returned. Otherwise, concurrent and later errors for a host share one CertificateErrorHandler.
 * The result is null when the decision is SkipCertificateError or Allowed, an empty string on
 * Cancelled, and otherwise a data URI from the browser helper for the error page. Clear, Dispose
 * and Destroy cancel handlers and reset the per-host state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using JsonRPC;

namespace GarmeVan.Modules.Browsers
{
    public class CertificateErrorsStore : RPCLifeTimeAwareInstance, ICertificateErrorsStore
	{
        private readonly IDialogs Dialogs;
        private readonly ILogger Logger;
        private readonly IBrowserHelper BrowserHelper;
        private readonly object _pendingRequestsLock = new object();
        /// <summary>
        /// Keyed by host. An entry stays after its task finishes and is removed only on
        /// cancellation, so later errors for that host reuse the earlier decision.
        /// </summary>
        private readonly Dictionary<string, CertificateErrorHandler> PendingRequests = new Dictionary<string, CertificateErrorHandler>();
        /// <summary>
        /// Hosts already logged in ignore mode. These are reset only by Clear.
        /// </summary>
        private readonly List<string> SkippedHosts = new List<string>();
        private string[] _trustedHosts = Array.Empty<string>();
        private bool _ignoreCertificateErrors;

        public CertificateErrorsStore(IBrowserHelper browserHelper, IDialogs dialogs, ILogger logger)
        {
            BrowserHelper = browserHelper;
            Dialogs = dialogs;
            Logger = logger;
        }

        public override void Dispose()
		{
            Clear();

            base.Dispose();
        }

		public void Clear()
		{
            lock (_pendingRequestsLock)
            {
                // Handlers are cancelled before the dictionary is emptied, because once it is
                // cleared they can no longer be reached.
                CancelPendingRequests();
                PendingRequests.Clear();
                SkippedHosts.Clear();
            }
        }

		public async Task<string> HandleCertificateErrorAsync(string url, string certificateError, bool forEdge)
		{
            if (BrowserHelper.IsInternalGarmeVanScheme(url))
            {
                return null;
            }

            var uri = new Uri(url);
            // A null TrustedHosts skips this check. For example, host "Example.com" matches a
            // trusted entry "example.com", since case is ignored.
            if (TrustedHosts is not null && TrustedHosts.Any(a => a.Equals(uri.Host, StringComparison.InvariantCultureIgnoreCase)))
            {
                return null;
            }

            var urlWithoutCredentials = BrowserHelper.RemovePrivacyDataFromUrlWhenNeeded(url);
            var logMessage = $"The {(forEdge ? "Edge" : "IE")} Browser received certificate error: {certificateError} navigating to \"{urlWithoutCredentials}\". Is the host \"{uri.Host}\" able to resolve? ";
            if (IgnoreCertificateErrors)
            {
                lock (_pendingRequestsLock)
                {
                    // A host is warned about only once while ignoring is on, until Clear empties
                    // the list.
                    if (SkippedHosts.Contains(uri.Host))
                    {
                        return null;
                    }

                    Logger.Warn($"{logMessage}The certificate error is ignored.");
                    SkippedHosts.Add(uri.Host);
                    return null;
                }
            }

            var pendingRequestCreated = false;
            CertificateErrorHandler request;
            lock (_pendingRequestsLock)
            {
                // Only the first error for a host creates a handler. Later callers await the same
                // task, so the creator flag decides who logs and who removes the entry.
                if (!PendingRequests.TryGetValue(uri.Host, out request))
                {
                    request = new CertificateErrorHandler(url, certificateError, BrowserHelper, Dialogs, Logger);
                    PendingRequests.Add(uri.Host, request);
                    pendingRequestCreated = true;
                }
            }

            var result = await request.Task;
            if (result == CertificateDecision.SkipCertificateError || result == CertificateDecision.Allowed)
            {
                return null;
            }

            if (result == CertificateDecision.Cancelled)
            {
                // Only the creator removes a cancelled entry, so the next error for that host
                // starts a fresh handler. Callers that joined also return an empty string.
                if (pendingRequestCreated)
                {
                    lock (_pendingRequestsLock)
                    {
                        PendingRequests.Remove(uri.Host);
                    }
                }

                return string.Empty;
            }

            // A caller reaching here without creating the entry is reusing a stored decision, so
            // it logs that.
            if (!pendingRequestCreated)
            {
                Logger.Warn($"{logMessage}The last user decision is applied.");
            }

            return BrowserHelper.GetCertificateErrorPageDataUri(url, certificateError, forEdge);
        }

        public bool IgnoreCertificateErrors
        {
            get => _ignoreCertificateErrors;
            set => _ignoreCertificateErrors = value;
        }

        public string[] TrustedHosts
        {
            get => _trustedHosts;
            set => _trustedHosts = value;
        }

        public void Destroy()
        {
            Dispose();
        }

        public void CancelPendingRequests()
		{
            lock (_pendingRequestsLock)
            {
                foreach (var pendingRequest in PendingRequests.Values.ToList()) // ToList() because we're changing our list while enumerating over it
                {
                    pendingRequest.Cancel();
                }
            }
		}
	}
}
