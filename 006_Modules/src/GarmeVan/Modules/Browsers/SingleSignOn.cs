/*
 * Hands out single sign-on cookies for URLs that pass the configured filters. While switched on,
 * it polls the machine's sign-on capabilities every ten seconds. Turning Enabled on clears the
 * stored capabilities and starts the polling loop. Turning it off, or disposing, clears a flag
 * that ends the loop after its current pass. The loop, the cookie lookup, the logged URL list and
 * the enabled flag all share the syncRoot lock, and GetCookiesForUrl may only be called while
 * enabled.
 */
using System;
namespace GarmeVan.Modules.Browsers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    using NativeWin32;

    using GarmeVan.Common;
    using GarmeVan.Configuration;
    using GarmeVan.Modules.Contracts.Browsers;
    using GarmeVan.Modules.Contracts.Environment;
    using GarmeVan.Modules.Contracts.Logger;
    using GarmeVan.Modules.WebFilter;

    public class SingleSignOn : UrlFilterHandlerBase<UrlFilter>, ISingleSignOn, IDisposable
    {
        #region Fields

        /// <summary>
        /// URLs already logged as having received cookies, so each is logged once until the list is
        /// cleared.
        /// </summary>
        private readonly List<string> cachedCookies = new List<string>();

        private readonly IEnvironment environment;

        private readonly bool logCookies;

        private readonly ILogger logger;

        /// <summary>
        /// Last capabilities seen by the polling loop; null means the next poll counts as the first
        /// detection.
        /// </summary>
        private SingleSignOnCapabilities[] capabilities;

        private bool enabled;

        /// <summary>
        /// Read by the polling loop outside the lock; clearing it stops the loop at its next check.
        /// </summary>
        private bool monitoring;

        private int monitorGeneration;

        private readonly AsyncValueGetter<SingleSignOnCapabilities[]> capabilitiesGetter;

        private SingleSignOnCapabilitiesChangedEventHandler capabilitiesChanged;

        #endregion

        #region Constructors and Destructors

        public SingleSignOn(ILogger logger, IEnvironment environment, GarmeVanConfig config)
        {
            this.environment = environment;
            this.logCookies = config.Debug.LogBrowserSso;
            this.logger = logger;
            this.capabilitiesGetter = new AsyncValueGetter<SingleSignOnCapabilities[]>(SingleSignOnDetector.DetectCapabilitiesAsync, false);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the getter's latest value directly, not the array the polling loop compared and
        /// stored.
        /// </summary>
        public SingleSignOnCapabilities[] Capabilities => this.capabilitiesGetter.Value;

        #endregion

        #region Public Events

        public event SingleSignOnCapabilitiesChangedEventHandler CapabilitiesChanged
        {
            // Lock-free add: if another thread swapped the delegate between the read and the
            // CompareExchange, the combine is retried on the new value.
            add
            {
                SingleSignOnCapabilitiesChangedEventHandler handler;
                SingleSignOnCapabilitiesChangedEventHandler updated;
                do
                {
                    handler = this.capabilitiesChanged;
                    updated = (SingleSignOnCapabilitiesChangedEventHandler)Delegate.Combine(
                        handler,
                        value);
                }
                while (
                    System.Threading.Interlocked.CompareExchange(
                        ref this.capabilitiesChanged,
                        updated,
                        handler) != handler);
            }

            // Same retry loop as add, removing the handler instead.
            remove
            {
                SingleSignOnCapabilitiesChangedEventHandler handler;
                SingleSignOnCapabilitiesChangedEventHandler updated;
                do
                {
                    handler = this.capabilitiesChanged;
                    updated = (SingleSignOnCapabilitiesChangedEventHandler)Delegate.Remove(
                        handler,
                        value);
                }
                while (
                    System.Threading.Interlocked.CompareExchange(
                        ref this.capabilitiesChanged,
                        updated,
                        handler) != handler);
            }
        }

        #endregion

        #region Public Methods and Operators

        public void CleanCachedData()
        {
            lock (this.syncRoot)
            {
                this.cachedCookies.Clear();
            }
        }

        /// <summary>
        /// Runs the setter on a thread pool thread so the caller does not wait for the syncRoot
        /// lock.
        /// </summary>
        public Task ChangeEnabledAsync(bool enabled) => Task.Run(() => this.Enabled = enabled);

        #endregion

        #region Methods

        /// <summary>
        /// Falls back to the raw value when there is no environment or when the expansion returns
        /// null.
        /// </summary>
        protected override string ExpandValue(string value) => this.environment?.Expand(value) ?? value;

        #endregion

        #region Interface Methods

        public bool Enabled
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.enabled;
                }
            }

            set
            {
                lock (this.syncRoot)
                {
                    // Setting the same value again does nothing, so a second enable does not start
                    // a second polling loop.
                    if (this.enabled == value)
                    {
                        return;
                    }

                    this.enabled = value;
                    if (this.enabled)
                    {
                        // Redetection
                        this.capabilities = null;
                        this.logger?.Info("Starting to monitor SSO enabled status");
                        this.StartMonitorLocalIntranetSecurityZone();
                    }
                    else
                    {
                        this.StopMonitorLocalIntranetSecurityZone();
                    }

                    // Either toggle clears the logged URL list, so URLs are logged afresh in the
                    // next on period.
                    this.CleanCachedData();
                }
            }
        }

        public SingleSignOnCookie[] GetCookiesForUrl(string url)
        {
            lock (this.syncRoot)
            {
                // Calling while disabled throws InvalidOperationException; a malformed URL, a URL
                // that fails the filters, or a COMException from the lookup all yield an empty
                // array instead.
                if (!this.enabled)
                {
                    throw new InvalidOperationException("Function may not be called if single sign-on is disabled");
                }

                if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out _))
                {
                    return Array.Empty<SingleSignOnCookie>();
                }

                if (!this.IsFiltered(url))
                {
                    return Array.Empty<SingleSignOnCookie>();
                }

                try
                {
                    var result = ProofOfPossessionCookieInfoManager.GetCookieInfoForUri(url).Select(
                        x =>
                            {
                                string data = x.Data;
                                // Cuts the SameSite attribute and everything after it, e.g. "a=b;
                                // SameSite=None; Secure" becomes "a=b"; a match at index 0 is kept
                                // because pos must be positive.
                                int pos = x.Data.IndexOf("; SameSite=", StringComparison.InvariantCultureIgnoreCase);
                                if (pos > 0)
                                {
                                    data = data.Substring(0, pos);
                                }

                                // Cookies whose name starts with "HTTP:", in any letter case, are
                                // flagged as headers.
                                return new SingleSignOnCookie { Name = x.Name, Data = data, IsHeader = x.Name.StartsWith("HTTP:", StringComparison.InvariantCultureIgnoreCase) };
                            }).ToArray();
                    // A URL is recorded only when debug cookie logging is on and at least one
                    // cookie was found.
                    if (result.Length != 0 && this.logCookies)
                    {
                        this.CachedCookie(url);
                    }

                    return result;
                }
                catch (COMException)
                {
                    return Array.Empty<SingleSignOnCookie>();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called under the syncRoot lock from GetCookiesForUrl; the Contains check keeps each URL
        /// to one log line.
        /// </summary>
        private void CachedCookie(string url)
        {
            if (this.cachedCookies.Contains(url))
            {
                return;
            }

            this.cachedCookies.Add(url);
            this.logger?.Info("Cookie cached: " + url);
        }

        private bool IsFiltered(string url)
        {
            // With no filters configured every URL passes; otherwise a matching filter is needed.
            if (this.Filters.Length == 0)
            {
                return true;
            }

            return this.GetFilterForUrl(url) != null;
        }

        private void StopMonitorLocalIntranetSecurityZone() => this.monitoring = false;

        /// <summary>
        /// Runs as async void, so the Enabled setter returns once the first await yields while the
        /// loop carries on in thread pool continuations.
        /// </summary>
        private async void StartMonitorLocalIntranetSecurityZone()
        {
            this.monitoring = true;
            var generation = ++this.monitorGeneration;
            do
            {
                // Fetches fresh capabilities outside the lock, so the lock is held only while
                // comparing and storing them.
                var current = await this.capabilitiesGetter.UpdateAsync().ConfigureAwait(false);
                lock (this.syncRoot)
                {
                    var firstRun = this.capabilities == null;
                    // Only a first run or a changed sequence updates the stored array, logs and
                    // notifies listeners; identical polls pass silently.
                    if (firstRun || !this.capabilities.SequenceEqual(current))
                    {
                        this.capabilities = current;
                        if (CollectionChecks.HasItemsArray(current))
                        {
                            this.logger?.Info((firstRun ? "Detected" : "Updated") + " capabilities: " + string.Join(", ", current));
                        }
                        else if (firstRun)
                        {
                            this.logger?.Info("No capabilities");
                        }
                        else
                        {
                            this.logger?.Warn("Assuming single-sign-on is not available anymore, because all capabilities were dropped");
                        }

                        // Listeners get a copy, so changing it leaves the stored array intact;
                        // they run while the lock is held.
                        this.capabilitiesChanged?.Invoke(this.capabilities.ToArray());
                    }
                }

                // Skips the wait when monitoring was stopped during the poll, so the loop ends at
                // once.
                if (this.monitoring && generation == this.monitorGeneration)
                {
                    await Task.Delay(TimeSpan.FromSeconds(10)).ConfigureAwait(false);
                }
            }
            while (this.monitoring && generation == this.monitorGeneration);
        }

        #endregion

        /// <summary>
        /// Stops the polling loop; a loop that is already waiting ends after its current delay.
        /// </summary>
        public void Dispose()
        {
            this.StopMonitorLocalIntranetSecurityZone();
        }
    }
}
