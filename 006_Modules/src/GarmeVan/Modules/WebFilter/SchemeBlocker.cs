/*
 * Decides whether a URL's scheme is blocked and reports blocks through a log warning, a forbidden
 * dialog and the SchemeBlocked event. Initialize rebuilds the filter list from the scheme filter
 * config. MustBlockUrl then asks the base class for the filter matching the URL and falls back to
 * BlockUnknownSchemes when none matches. FireSchemeBlocked extracts the scheme and passes it, with
 * the matching filter, to OnSchemeBlocked.
 */
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.WebFilter;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GarmeVan.Modules.WebFilter
{
    public class SchemeBlocker : UrlFilterHandlerBase<SchemeFilter>, ISchemeBlocker
    {
        private readonly IEnvironment _environment;
        private readonly SchemeFilterConfig _filter;
        private readonly ILogger _logger;
        private readonly IDialogs _dialogs;
        private readonly Lazy<IBrowserHelper> _browserHelper;

        public SchemeBlocker(
            IEnvironment environment, 
            GarmeVanConfig config, 
            ILogger logger, 
            IDialogs dialogs, 
            IContainer container)
        {
            _environment = environment;
            _filter = config.WebFilter.SchemeFilter;
            _logger = logger;
            _dialogs = dialogs;

            // The browser helper is resolved from the container only on first use, so it does not
            // have to be resolvable while this class is constructed.
            _browserHelper = new Lazy<IBrowserHelper>(() => container.Resolve<IBrowserHelper>());
        }

        protected override string ExpandValue(string value)
        {
            // If there is no environment, or Expand returns null, the raw value is used.
            return (_environment?.Expand(value)) ?? value;
        }

        /// <summary>
        /// Raised when an blocking of an scheme occurs.
        /// </summary>
        public event SchemeBlockedEventHandler SchemeBlocked;

        public bool BlockUnknownSchemes { get; set; }

        public bool MustBlockUrl(string url)
        {
            var fitting = GetFilterForUrl(url);

            // A matching filter decides even when it allows: a filter with Block false permits its
            // scheme even when unknown schemes are denied.
            return fitting != null 
                ? fitting.Block 
                : BlockUnknownSchemes;
        }

        public void FireSchemeBlocked(string url, ITab tab)
        {
            Uri parsedUrl;
            // If parsing fails, parsedUrl stays null and reading Scheme below throws; the catch
            // then uses the raw URL, or an empty string for null.
            Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out parsedUrl);

            string scheme = string.Empty;
            try
            {
                scheme = parsedUrl.Scheme;
            }
            catch
            {
                scheme = url ?? "";
            }

            OnSchemeBlocked(url, scheme, GetFilterForUrl(url), tab);
        }

        private void OnSchemeBlocked(string url, string scheme, SchemeFilter filter, ITab tab)
        {
            // A null filter means the block came from BlockUnknownSchemes, so it is always logged;
            // otherwise the filter's own Log flag decides.
            if (filter == null || filter.Log)
            {
                var minimizedUrl = _browserHelper.Value.RemovePrivacyDataFromUrlWhenNeeded(url);
                _logger.Warn("User attempted to access the scheme '" + minimizedUrl + "', which is blocked by the scheme filter!");
            }
            // The dialog needs both the global ShowBlockDialog setting and the filter's setting,
            // where there is a filter.
            if (_filter.ShowBlockDialog && (filter == null || filter.ShowBlockDialog))
            {
                _dialogs.ShowForbidden(_browserHelper.Value.GetShortenedUrl(url, 100), "User attempted to access a scheme blocked by the scheme filter.");
            }

            SchemeBlocked?.Invoke(url, scheme, filter, tab);
        }

        /// <summary>
        /// Runs Initialize on a thread pool thread.
        /// </summary>
        public Task InitializeAsync() => Task.Run(Initialize);

        public void Initialize()
        {
            // Clearing first keeps repeated Initialize calls from stacking filters.
            ClearFilters();

            // Check if the filter is enabled. If not then everything is allowed
            if (!_filter.Enabled)
            {
                BlockUnknownSchemes = false;
                IsInitialized = true;

                return;
            }

            // When the filter is enabled, a Deny default blocks any scheme that no filter matches.
            BlockUnknownSchemes = _filter.DefaultBehavior == FilterBehavior.Deny;

            // Now we can add all the filters
            var filters = _filter.Schemes.Select(s => new SchemeFilter
            {
                Log = s.Log ?? true,
                Block = s.Block,
                Scheme = s.Scheme,
                ShowBlockDialog = s.ShowBlockDialog ?? true
            }).ToArray();

            // Log and ShowBlockDialog default to true when the config leaves them unset.
            AddFilters(filters);

            IsInitialized = true;
        }

        public bool IsInitialized { get; private set; }

        public void Dispose() { }
    }
}
