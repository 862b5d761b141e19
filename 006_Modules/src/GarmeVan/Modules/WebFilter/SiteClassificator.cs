/*
 * Decides whether a page or URL passes the content filter by handing it to a WebsiteClassificator,
 * which is built from an encrypted database file in the working directory, unless the URL matches
 * an exclusion filter first. Initialize reads the content-filter config, loads the database once,
 * applies the classification options, custom keyword patterns and exclusion filters, and then sets
 * Enabled and IsInitialized. A single lock guards the classificator, the database file and the
 * filter list. Because Monitor locks are reentrant, Initialize can call setters that take the same
 * lock. FireSiteBlocked logs the block, can show a dialog and raises SiteNotAllowed.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;
using GarmeVan.Modules.WebFilter.WebsiteClassification;

namespace GarmeVan.Modules.WebFilter;

public class SiteClassificator : ISiteClassificator, IGarmeVanModule, IDisposable
{
    private bool _enabled;
    public bool IsInitialized
    {
        get
        {
            bool result = default(bool);
            result = _isInitialized;
            return result;
        }
        private set
        {
            _isInitialized = value;
        }
    }

    /// <summary>
    /// Set on the first load attempt whether or not the file exists, so a missing database is
    /// logged once and never looked for again.
    /// </summary>
    private bool _dbLoaded;
    /// <summary>
    /// Read from the environment at construction and passed as the key to
    /// EncryptedDatabaseFromFile.
    /// </summary>
    private readonly string _digest;
    /// <summary>
    /// Checked in insertion order; the first filter that matches decides the exclusion.
    /// </summary>
    private readonly List<UrlFilter> _excludeUrlFilters;
    private readonly ILogger _log;
    private readonly IEnvironment _environment;
    private readonly ContentFilterConfig _config;
    private readonly IDialogs _dialogs;
    /// <summary>
    /// Resolved from the container on first use rather than in the constructor.
    /// </summary>
    private readonly Lazy<IBrowserHelper> _browserHelper;
    private readonly object _lockSiteClassificator;
    private bool _classificateWebSiteDomains;
    private bool _classificateWebSiteKeywords;
    /// <summary>
    /// Stays null when the database file is missing, and then RefreshClassificator never builds a
    /// classificator.
    /// </summary>
    private EncryptedDatabaseFromFile? _databaseFile;
    private string[] _forbiddenWebSiteClassificationCategories;
    /// <summary>
    /// While null, every query returns a Classification of true with no match, the same result as
    /// an excluded URL.
    /// </summary>
    private WebsiteClassificator? _websiteClassificator;
    private bool _isInitialized;
    private bool _showBlockDialog;

    public event SiteClassificationEventHandler? SiteNotAllowed;

    public bool ClassificateWebSiteDomains
    {
        get
        {
            bool result = default(bool);
            result = _classificateWebSiteDomains;
            return result;
        }
        // RefreshClassificator only creates or disposes the instance, so the flag is also pushed
        // onto an instance that already exists.
        set
        {
            lock (_lockSiteClassificator)
            {
                _classificateWebSiteDomains = value;
                RefreshClassificator();
                WebsiteClassificator? websiteClassificator = _websiteClassificator;
                if (websiteClassificator != null)
                {
                    websiteClassificator.FilterDomains = _classificateWebSiteDomains;
                }
            }
        }
    }

    public bool ClassificateWebSiteKeywords
    {
        get
        {
            bool result = default(bool);
            result = _classificateWebSiteKeywords;
            return result;
        }
        set
        {
            lock (_lockSiteClassificator)
            {
                _classificateWebSiteKeywords = value;
                RefreshClassificator();
                WebsiteClassificator? websiteClassificator = _websiteClassificator;
                if (websiteClassificator != null)
                {
                    websiteClassificator.FilterKeywords = _classificateWebSiteKeywords;
                }
            }
        }
    }

    public string[] ForbiddenWebSiteClassificationCategories
    {
        get
        {
            string[] result = default(string[]);
            result = _forbiddenWebSiteClassificationCategories;
            return result;
        }
        // An empty array counts as switched off in RefreshClassificator, so clearing categories
        // while both flags are false disposes the classificator.
        set
        {
            lock (_lockSiteClassificator)
            {
                _forbiddenWebSiteClassificationCategories = value;
                RefreshClassificator();
                WebsiteClassificator? websiteClassificator = _websiteClassificator;
                if (websiteClassificator != null)
                {
                    websiteClassificator.ForbiddenWebSiteClassificationCategories = _forbiddenWebSiteClassificationCategories;
                }
            }
        }
    }

    public SiteClassificator(
        IEnvironment environment,
        GarmeVanConfig config,
        ILogger logger,
        IDialogs dialogs,
        IContainer container
    )
    {
        _lockSiteClassificator = new object();
        _forbiddenWebSiteClassificationCategories = Array.Empty<string>();
        _excludeUrlFilters = new List<UrlFilter>();
        _log = logger;
        _environment = environment;
        _config = config.WebFilter.ContentFilter;
        _log = logger;
        _dialogs = dialogs;
        _browserHelper = new Lazy<IBrowserHelper>(() => container.Resolve<IBrowserHelper>());
        // The null-forgiving operator assumes the environment always provides this variable.
        _digest = environment.GetWellKnownVariable(WellKnownEnvironmentVariables.CryptoKeyMD5)!.ToString();
    }

    public void Dispose()
    {
        lock (_lockSiteClassificator)
        {
            _websiteClassificator?.Dispose();
            _websiteClassificator = null;
            _databaseFile?.Dispose();
            _databaseFile = null;
        }
    }

    /// <summary>
    /// Exclusion is checked before taking the lock, and that check takes the lock separately.
    /// </summary>
    public Classification ClassificateSite(string? parentUrl, string url, string title, string metaKeys, string body)
    {
        if (MustExcludeUrlFromClassification(url))
        {
            Match? match = null;
            return new Classification(true, match);
        }
        lock (_lockSiteClassificator)
        {
            if (_websiteClassificator == null)
            {
                Match? match = null;
                return new Classification(true, match);
            }
            Site domain = new Site(parentUrl, url, title, metaKeys, body);
            // The page's title, meta keys and body are registered first, so the following lookup
            // by URL can use them.
            _websiteClassificator.AddNewSite(domain);
            return _websiteClassificator.GetClassification(url);
        }
    }

    public Task<Classification> ClassificateSiteAsync(string? parentUrl, string url, string title, string metaKeys, string body)
    {
        return Task.Run(() => ClassificateSite(parentUrl, url, title, metaKeys, body));
    }

    /// <summary>
    /// Looks up by URL alone and registers no page content, unlike ClassificateSite.
    /// </summary>
    public Classification ClassificateUrl(string url)
    {
        if (MustExcludeUrlFromClassification(url))
        {
            Match? match = null;
            return new Classification(true, match);
        }
        lock (_lockSiteClassificator)
        {
            Classification? classification = _websiteClassificator?.GetClassification(url);
            return classification ?? new Classification(true, null);
        }
    }

    public void FireSiteBlocked(string url, Classification classification, ITab tab)
    {
        OnSiteNotAllowed(url, classification, tab);
    }

    private void OnSiteNotAllowed(string url, Classification classification, ITab? tab)
    {
        // The log gets the URL with privacy data removed, while the dialog gets the URL shortened
        // with a limit of 100.
        string shownUrl = _browserHelper.Value.RemovePrivacyDataFromUrlWhenNeeded(url);
        _log.Warn(((classification.Match != null)
            ? ("URL '"
            + shownUrl
            + "' doesn't match website classification: "
            + classification.Match.Source
            + ": '"
            + classification.Match.Keyword)
            : ("URL '" + shownUrl + "' doesn't match website classification.")));
        if (ShowBlockDialog)
        {
            _dialogs.ShowForbidden(_browserHelper.Value.GetShortenedUrl(url, 100), "URL classification");
        }
        SiteNotAllowed?.Invoke(url, classification, tab);
    }

    public UrlFilter[] ExcludeClassificationUrlFilters
    {
        get
        {
            UrlFilter[] result = default(UrlFilter[]);
            lock (_lockSiteClassificator)
            {
                result = _excludeUrlFilters.ToArray();
                return result;
            }
        }
    }

    public void AddExcludeClassificationUrlFilter(UrlFilter filter)
    {
        lock (_lockSiteClassificator)
        {
            _excludeUrlFilters.Add(filter);
        }
    }

    public void RemoveExcludeClassificationUrlFilter(UrlFilter filter)
    {
        lock (_lockSiteClassificator)
        {
            // Only the first entry equal to the filter is removed, so a filter added twice needs
            // two calls.
            _excludeUrlFilters.Remove(_excludeUrlFilters.FirstOrDefault((UrlFilter a) => a.Equals(filter)));
        }
    }

    public void ClearExcludeClassificationUrlFilters()
    {
        lock (_lockSiteClassificator)
        {
            _excludeUrlFilters.Clear();
        }
    }

    /// <summary>
    /// Refreshing first creates the classificator if any option is on; if it still does not exist,
    /// the keyword is dropped without notice.
    /// </summary>
    public void AddCustomKeyword(string keyword, bool block, bool parseTitle, bool parseMetaTag, bool parseUrl, bool parseBody)
    {
        RefreshClassificator();
        _websiteClassificator?.AddCustomKeyword(keyword, block, parseTitle, parseMetaTag, parseUrl, parseBody);
    }

    public Task InitializeAsync()
    {
        return Task.Run(Initialize);
    }

    public void Initialize()
    {
        lock (_lockSiteClassificator)
        {
            // Resetting to false makes the final Enabled = true a real change, so its setter runs
            // and clears the classificator cache.
            Enabled = false;
            ClearExcludeClassificationUrlFilters();
            // With the filter disabled in config, the database is never loaded and Enabled stays
            // false, yet the instance still counts as initialized.
            if (!_config.Enabled)
            {
                IsInitialized = true;
                return;
            }
            // The database must exist before the options below are set, or their
            // RefreshClassificator calls cannot build a classificator. Example: if UseKeywords and
            // UseDomains are both true, the keyword setter builds the instance while the domain
            // flag still holds its old value, and the domain setter then sets FilterDomains to
            // true on it.
            LoadDBFromFileIfNeeded();
            ShowBlockDialog = _config.ShowBlockDialog;
            ClassificateWebSiteKeywords = _config.UseKeywords;
            ClassificateWebSiteDomains = _config.UseDomains;
            ForbiddenWebSiteClassificationCategories = _config.Categories;
            ContentFilterPatternConfig[] customPatterns = _config.CustomPatterns;
            foreach (ContentFilterPatternConfig pattern in customPatterns)
            {
                AddCustomKeyword(pattern.Pattern, pattern.Access == ContentFilterPatternAccessType.Block, pattern.Criteria.Title, pattern.Criteria.Meta, pattern.Criteria.Url, pattern.Criteria.Body);
            }
            // Four built-in exclusions are added before the configured exempt URLs, because the
            // list was cleared above.
            AddExcludeClassificationUrlFilter(new UrlFilter
            {
                Url = "http://*.garmevan.com/*"
            });
            AddExcludeClassificationUrlFilter(new UrlFilter
            {
                Url = "https://*.garmevan.com/*"
            });
            AddExcludeClassificationUrlFilter(new UrlFilter
            {
                Url = "http://*.bing.com/*"
            });
            AddExcludeClassificationUrlFilter(new UrlFilter
            {
                Url = "http://localhost:*/*"
            });
            foreach (UrlFilter exemptUrl in _config.ExemptUrls)
            {
                AddExcludeClassificationUrlFilter(exemptUrl);
            }
            Enabled = true;
            IsInitialized = true;
        }
    }

    private void LoadDBFromFileIfNeeded()
    {
        lock (_lockSiteClassificator)
        {
            if (_dbLoaded)
            {
                return;
            }
            _dbLoaded = true;
            // Resolved against the process's current directory, not the executable's folder.
            string databasePath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "WebsiteClassification.db");
            if (!System.IO.File.Exists(databasePath))
            {
                _log.Error("The website classification database '" + databasePath + "' doesn't exist.");
            }
            else
            {
                _databaseFile = new EncryptedDatabaseFromFile(databasePath, _digest);
            }
            RefreshClassificator();
        }
    }

    private void RefreshClassificator()
    {
        // The instance is dropped only when keywords, domains and categories are all off;
        // otherwise an existing instance is kept and only updated by the property setters.
        if (!_classificateWebSiteKeywords && !_classificateWebSiteDomains && _forbiddenWebSiteClassificationCategories.Length == 0)
        {
            _websiteClassificator?.Dispose();
            _websiteClassificator = null;
        }
        else if (_websiteClassificator == null && _databaseFile != null)
        {
            _websiteClassificator = new WebsiteClassificator(_classificateWebSiteDomains, _classificateWebSiteKeywords, _databaseFile, _forbiddenWebSiteClassificationCategories);
        }
    }

    public bool MustExcludeUrlFromClassification(string url)
    {
        return GetMatchingExcludeClassificationFilter(url) != null;
    }

    private UrlFilter? GetMatchingExcludeClassificationFilter(string url)
    {
        // Empty URLs and "about:" pages return no filter, so they are not excluded and go on to
        // classification.
        if (string.IsNullOrEmpty(url) || url.StartsWith("about:"))
        {
            return null;
        }
        Uri uri;
        try
        {
            uri = new Uri(url);
        }
        catch
        {
            // A string that cannot be parsed as an absolute Uri is treated as not excluded.
            return null;
        }
        lock (_lockSiteClassificator)
        {
            return _excludeUrlFilters.FirstOrDefault(a => a.IsMatching(uri));
        }
    }

    public bool Enabled
    {
        get
        {
            bool result = default(bool);
            lock (_lockSiteClassificator)
            {
                result = _enabled;
                return result;
            }
        }
        set
        {
            lock (_lockSiteClassificator)
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_enabled)
                {
                    // Does nothing after the first load attempt; when turning on, cached
                    // classifications are cleared so results are computed again.
                    LoadDBFromFileIfNeeded();
                    WebsiteClassificator? websiteClassificator = _websiteClassificator;
                    websiteClassificator?.ClearCache();
                }
            }
        }
    }

    /// <summary>
    /// Read by OnSiteNotAllowed and set from the config during Initialize.
    /// </summary>
    public bool ShowBlockDialog
    {
        get
        {
            bool result = default(bool);
            result = _showBlockDialog;
            return result;
        }
        set
        {
            _showBlockDialog = value;
        }
    }
}
