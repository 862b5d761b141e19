using System;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
    /// <summary>
    /// Provides various helper functions
    /// </summary>
    [RPC("garmeVan.browsers.helper")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(ErrorPageUriType))]
    public interface IBrowserHelper
    {
        /// <summary>
        /// Generates browser settings for a new browser instance based from [optionalBaseSettings] (if specified). Copies all required inheritable settings from [openerBrowser] to the returned instance.
        /// </summary>
        TResultBrowserSettings GenerateSettingsForNewBrowser<TResultBrowserSettings>(IBrowser openerBrowser,
            TResultBrowserSettings optionalBaseSettings = default) where TResultBrowserSettings : BrowserSettings;

        /// <summary>
        /// Converts GarmeVan content://... scheme resource into a http://... url (optionally with port)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string ConvertPossibleContentSchemaUrl(string url);

        /// <summary>
        /// Returns whether the given url is a special GarmeVan kiosk browser internal url
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsInternalGarmeVanScheme(string url);

        /// <summary>
        /// Returns whether the given url is a special PDF url link
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsPdfScheme(string url);

        /// <summary>
        /// Returns URL without privacy/security specific data for command line parameters
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string RemovePrivacyDataFromUrlWhenNeeded(string url);

        /// <summary>
        /// Returns an error page as data:... URI
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string GetErrorPageDataUri(PageErrorData pageErrorData, bool forEdge = false);

        /// <summary>
        /// Returns a certificate error page as data:... URI
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        // ReSharper disable once InconsistentNaming
        string GetCertificateErrorPageDataUri(string url, string error, bool forEdge = false);

        /// <summary>
        /// Shortens url if needed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string GetShortenedUrl(string url, int maxLength = 100);

        /// <summary>
        /// Returns the default UserAgent of the webview (when starting it and not overriding the useragent given)
        /// </summary>
        [RPC(CacheType.KeepForever)]
        string ElectronUserAgent { get; }

        /// <summary>
        /// Returns the default UserAgent of the usable edge (when starting it and not overriding the useragent given)
        /// </summary>
        [RPC(CacheType.KeepForever)]
        string EdgeUserAgent { get; }

        /// <summary>
        /// Returns the original url passed to null
        /// </summary>
        /// <param name="url">garmevan-internal://- or garmevan-pdf://- URL</param>
        /// <param name="pdf">Convert garmevan-pdf:// schemes</param>
        /// <param name="garmeVanInternal">Convert garmevan-internal:// schemes</param>
        [RPC(CacheType.DefaultAllow)]
        string GetOriginalUrlFromInternalUrl(string url, bool pdf = true, bool garmeVanInternal = true);

        /// <summary>
        /// Returns an search query URL pointing to the target search engine host for the given search value value
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string GetSearchQueryUrl(string value);

        /// <summary>
        /// Check for navigation restern.
        /// </summary>
        /// <param name="settings">application settings and config.js htmlBrowserCreateOptions</param>
        /// <param name="forEdge">true if is checked from edge browser</param>
        /// <param name="tab">tab of the browser.</param>
        /// <returns>Url or empty string if restrictions has violated.</returns>
        [RPC(CacheType.DefaultAllow)]
        string CheckNavigationRestriction(NavigationRestrictionCheckSettings settings, bool forEdge, ITab tab);

        /// <summary>
        /// Check for navigation restern.
        /// </summary>
        /// <param name="settings">application settings and config.js htmlBrowserCreateOptions</param>
        /// <returns>True explicitly allow frames of the parent frame. False for allowing frames pointing to the current frameDomain.</returns>
        [RPC(CacheType.DefaultAllow)]
        bool CheckParentFrameIsExplicitlyAllowed(NavigationRestrictionCheckSettings settings);

        /// <summary>
        /// Returns the accept language header value like the electron version sets it as header value.
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string AcceptLanguageHeaderValue { get; }

        /// <summary>
        /// Returns the accept language header value set for the electron version, if the garmevan setting for sorting languages by priority is disabled.
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string AcceptLanguageHeaderValueWithNoPropabilities { get; }
    }
}
