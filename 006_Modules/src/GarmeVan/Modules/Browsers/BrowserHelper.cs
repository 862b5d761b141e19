/*
 * Helps browser tabs with settings and URLs: it builds settings for new windows, recognizes and
 * rewrites internal, error and pdf URLs, builds error page URLs that carry JSON error data in
 * their query string, and produces user agent and Accept-Language values. Navigation checks run
 * the scheme blocker, site classificator and URL blocker in that order, and the first block
 * returns a redirect URL. Configured URLs and templates pass through environment.Expand before
 * use, so variable markers in configuration resolve against the injected environment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;
using GarmeVan.Modules.Environment;
using JsonSerializerHelper = JsonRPC.JsonSerializerHelper;

namespace GarmeVan.Modules.Browsers;

public class BrowserHelper : IBrowserHelper
{
  /// <summary>
  /// Internal URLs use this scheme followed by ".", as in garmevan-internal.assets/..., or by
  /// ":///garmevan-errors" for errors; the two Edge constants below are host forms of the same
  /// locations.
  /// </summary>
  public const string InternalGarmeVanScheme = "garmevan-internal";
  public const string InternalGarmeVanEdgeAssets = "https://garmevan-internal.assets/";
  public const string InternalGarmeVanEdgeErrors = "https://garmevan-internal.errors/";
  public const string PdfScheme = "pdf";
  private readonly GarmeVanConfig config;
  private readonly ILogger logger;
  private readonly IEnvironment environment;
  private readonly IUrlBlocker urlBlocker;
  private readonly ISchemeBlocker schemeBlocker;
  private readonly ISiteClassificator siteClassificator;
  private readonly ILocalization localization;

  public BrowserHelper(GarmeVanConfig config, ILogger logger, IEnvironment environment, IUrlBlocker urlBlocker, ISchemeBlocker schemeBlocker, ISiteClassificator siteClassificator, ILocalization localization)
  {
    this.config = config;
    this.logger = logger;
    this.environment = environment;
    this.urlBlocker = urlBlocker;
    this.schemeBlocker = schemeBlocker;
    this.siteClassificator = siteClassificator;
    this.localization = localization;
  }

  /// <summary>
  /// Picks one of three sources for the new window's settings, lays optionalBaseSettings over the
  /// result when given, and makes sure StartPage is filled in.
  /// </summary>
  public TResultBrowserSettings GenerateSettingsForNewBrowser<TResultBrowserSettings>(
    IBrowser openerBrowser,
    TResultBrowserSettings optionalBaseSettings)
    where TResultBrowserSettings : BrowserSettings
  {
    TResultBrowserSettings browserSettings;
    // Because && binds tighter than ||, the default browser config is used when there is no
    // opener, or when the opener has no new-window config and UseDefaultBrowserConfigForNewWindows
    // is true; a null flag counts as false.
    if (openerBrowser == null || openerBrowser.Settings.BrowserConfigForNewWindows == null && openerBrowser.Settings.UseDefaultBrowserConfigForNewWindows.GetValueOrDefault())
    {
      // new windows should use the default browser config
      browserSettings = this.config.System.Browser.Clone<TResultBrowserSettings>(JsonSerializerHelper.DefaultSerializer);
    }
    else if (openerBrowser.Settings.BrowserConfigForNewWindows != null)
    {
      // merge browser for new windows into defaults
      browserSettings = openerBrowser.Settings.BrowserConfigForNewWindows.Merge<TResultBrowserSettings, BrowserConfig>(this.config.System.Browser, JsonSerializerHelper.DefaultSerializer);
    }
    else
    {
      // new windows should use a clone of the opener tab
      browserSettings = openerBrowser.Settings.Merge<TResultBrowserSettings, BrowserConfig>(this.config.System.Browser, JsonSerializerHelper.DefaultSerializer);
    }

    if (optionalBaseSettings != null)
    {
      // The merge result replaces browserSettings completely, so the StartPage check below sees
      // the merged values.
      browserSettings = optionalBaseSettings.Merge<TResultBrowserSettings, TResultBrowserSettings>(browserSettings, JsonSerializerHelper.DefaultSerializer);
    }

    if (browserSettings.StartPage == null)
    {
      // set startpage to initial url in case a start page is not set at this point
      browserSettings.StartPage = browserSettings.InitialUrl ?? "about:blank";
    }

    return browserSettings;
  }

  public string ConvertPossibleContentSchemaUrl(string url)
  {
    if (string.IsNullOrEmpty(url))
    {
      return url;
    }

    const string contentScheme = "content://";
    if (!url.StartsWith(contentScheme, StringComparison.InvariantCultureIgnoreCase))
    {
      return url;
    }

    const string fileScheme = "file://";
    if (!url.StartsWith(fileScheme, StringComparison.InvariantCultureIgnoreCase))
    {
      url = url.Replace(contentScheme, fileScheme);
    }

    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
    {
      return url;
    }

    // Expand variables after creating URL because otherwise we might encode variable parts; the URL has escaped their markers
    var path = System.Text.RegularExpressions.Regex.Replace(uri.AbsolutePath, "@%7B.*?%7D|%25[^/]*?%25", m => Uri.UnescapeDataString(m.Value));
    // Leading slashes are trimmed so the result always has exactly three slashes after "file:".
    var expandedUrl = "file:///" + path.TrimStart('/');
    expandedUrl = this.environment.Expand(expandedUrl);
    // The query is appended after expansion and is not expanded itself; Uri.Query starts with "?",
    // which Substring(1) drops.
    if (!string.IsNullOrEmpty(uri.Query))
    {
      expandedUrl = expandedUrl + "?" + uri.Query.Substring(1);
    }

    return expandedUrl + this.environment.Expand(uri.Fragment);
  }

  public bool IsInternalGarmeVanScheme(string url)
  {
    if (string.IsNullOrEmpty(url))
    {
      return false;
    }

    return
      url.StartsWith(InternalGarmeVanScheme + ".", StringComparison.InvariantCultureIgnoreCase) ||
      url.StartsWith(InternalGarmeVanEdgeAssets, StringComparison.InvariantCultureIgnoreCase) ||                                                                 // Edge internal scheme for builtin assets
      url.StartsWith(InternalGarmeVanEdgeErrors, StringComparison.InvariantCultureIgnoreCase);                                                                   // Edge internal scheme for errors
  }

  /// <summary>
  /// An error URL is one that starts with the expanded configured generic or certificate error URL,
  /// or with one of the two built-in error prefixes.
  /// </summary>
  public bool IsInternalGarmeVanErrors(string url)
  {
    if (string.IsNullOrEmpty(url))
    {
      return false;
    }

    if (this.config.System.Browser.GenericErrorUrl != null &&
        url.StartsWith(this.environment.Expand(this.config.System.Browser.GenericErrorUrl), StringComparison.InvariantCultureIgnoreCase))
    {
      return true;
    }

    const string internalGarmeVanWebView2Errors = InternalGarmeVanScheme + ":///garmevan-errors";

    if (this.config.System.Browser.CertificateErrorUrl != null &&
        url.StartsWith(this.environment.Expand(this.config.System.Browser.CertificateErrorUrl), StringComparison.InvariantCultureIgnoreCase))
    {
      return true;
    }

    return
      url.StartsWith(internalGarmeVanWebView2Errors, StringComparison.InvariantCultureIgnoreCase) ||                                                             // WebView2 based errors
      url.StartsWith(InternalGarmeVanEdgeErrors, StringComparison.InvariantCultureIgnoreCase);                                                                   // Edge internal scheme for errors
  }

  /// <summary>
  /// Returns the originalUrl query value for error or pdf URLs, and null for any other URL or when
  /// the value is missing.
  /// </summary>
  public string GetOriginalUrlFromInternalUrl(string url, bool pdf = true, bool garmeVanInternal = true)
  {
    if (string.IsNullOrEmpty(url))
    {
      return null;
    }

    if (garmeVanInternal && this.IsInternalGarmeVanErrors(url) || pdf && url.StartsWith("pdf://", StringComparison.InvariantCultureIgnoreCase))
    {
      return GetOriginalErrorPageUrl(ref url);
    }

    return null;
  }

  public bool IsPdfScheme(string url)
  {
    if (string.IsNullOrEmpty(url))
    {
      return false;
    }

    return
      url.StartsWith("pdf://", StringComparison.InvariantCultureIgnoreCase);
  }

  /// <summary>
  /// PreventUrlLogging wins over everything and hides the whole URL; otherwise user info, query and
  /// fragment are stripped only when PreventUrlParameterLogging is set.
  /// </summary>
  public string RemovePrivacyDataFromUrlWhenNeeded(string url)
  {
    if (string.IsNullOrEmpty(url))
    {
      url = string.Empty;
    }

    if (this.config.System.Logging.PreventUrlLogging)
    {
      return "[url]";
    }

    if (!this.config.System.Logging.PreventUrlParameterLogging)
    {
      return url;
    }

    try
    {
      // The URL must be absolute; an empty or relative value makes Uri throw, and the input is
      // then returned as it stands.
      return new UriBuilder(new Uri(url))
             {
               UserName = string.Empty,
               Password = string.Empty,
               Query = string.Empty,
               Fragment = string.Empty
             }
             .ToString();
    }
    catch
    {
      return url;
    }
  }

  /// <summary>
  /// Builds the error page URL whose pdfError parameter holds the JSON form of pageErrorData and
  /// whose originalUrl parameter holds the failed URL.
  /// </summary>
  public string GetErrorPageDataUri(PageErrorData pageErrorData, bool forEdge = false)
  {
    if (pageErrorData == null)
    {
      return string.Empty;
    }

    if (pageErrorData.ResourceType == ErrorPageUriType.Unknown)
    {
      return string.Empty;
    }

    // Mutates the caller's object so a null Url serializes as "" and Uri.EscapeDataString below
    // does not receive null.
    if (string.IsNullOrEmpty(pageErrorData.Url))
    {
      pageErrorData.Url = string.Empty;
    }

    using var sw = new StringWriter();
    JsonSerializerHelper.DefaultSerializer.Serialize(sw, pageErrorData, typeof(PageErrorData));
    var baseUrl = !string.IsNullOrEmpty(pageErrorData.BlockReason) ? (forEdge ? InternalGarmeVanEdgeErrors : PdfScheme + ":///garmevan-errors") :
                    this.config.System.Browser.GenericErrorUrl == null ? (forEdge ? InternalGarmeVanEdgeAssets + "views/generic/error.html" : InternalGarmeVanScheme + ".assets/views/generic/error.html") :
                      this.environment.Expand(this.config.System.Browser.GenericErrorUrl);
    return this.AddQueryStringToUrl(baseUrl, "pdfError={0}&originalUrl={1}", Uri.EscapeDataString(sw.ToString()), Uri.EscapeDataString(pageErrorData.Url));
  }

  /// <summary>
  /// The configured certificate error URL has priority over the built-in error locations;
  /// OffsetToInstigatorPage is set to -1 in the serialized data, and error is inserted as given.
  /// </summary>
  public string GetCertificateErrorPageDataUri(string url, string error, bool forEdge = false)
  {
    if (string.IsNullOrEmpty(url))
    {
      url = string.Empty;
    }

    using var sw = new StringWriter();
    var pageErrorData = new BasePageErrorData { Url = url, OffsetToInstigatorPage = -1 };
    JsonSerializerHelper.DefaultSerializer.Serialize(sw, pageErrorData, typeof(BasePageErrorData));
    var baseUrl = this.config.System.Browser.CertificateErrorUrl != null ? this.environment.Expand(this.config.System.Browser.CertificateErrorUrl) : forEdge ? InternalGarmeVanEdgeErrors : PdfScheme + ":///garmevan-errors";
    return this.AddQueryStringToUrl(baseUrl, "pdfError={0}&originalUrl={1}&error={2}", Uri.EscapeDataString(sw.ToString()), Uri.EscapeDataString(url), error);
  }

  /// <summary>
  /// The result can be up to maxLength + 3 characters long; for example a 15-character URL with
  /// maxLength 10 gives 10 characters plus "...". A negative maxLength with a non-empty URL makes
  /// Substring throw.
  /// </summary>
  public string GetShortenedUrl(string url, int maxLength)
  {
    if (string.IsNullOrEmpty(url))
    {
      url = string.Empty;
    }

    if (url.Length > maxLength)
    {
      return url.Substring(0, maxLength) + "...";
    }

    return url;
  }

  /// <summary>
  /// Appends with "&amp;" when the base URL already has a query, for example a configured error URL
  /// with its own parameters, and with "?" otherwise.
  /// </summary>
  private string AddQueryStringToUrl(string baseUrl, string queryString, params object[] values)
  {
    if (baseUrl.Contains("?"))
    {
      return baseUrl + "&" + string.Format(queryString, values);
    }

    return baseUrl + "?" + string.Format(queryString, values);
  }

  /// <summary>
  /// Both user agents are obtained through LazyValue.Get with their generator method; they differ
  /// only in the environment variable used and in the log prefix.
  /// </summary>
  public string ElectronUserAgent => LazyValue.Get(this, this.GenerateElectronUserAgent);
  public string EdgeUserAgent => LazyValue.Get(this, this.GenerateEdgeWebView2UserAgent);

  /// <summary>
  /// Builds a %variable% template from the configured modification type and expands it; the enum
  /// name becomes the variable name, as in "%DefaultEdgeUserAgent%".
  /// </summary>
  private string GenerateCustomUserAgent(string revisionKey, WellKnownEnvironmentVariables browserVersionEnvironmentKey)
  {
    var cfg = this.config.System.Browser.UserAgent;
    string ua;
    switch (cfg.ModificationType)
    {
      case UserAgentModificationType.AppendGarmeVan:
        ua = $"%{browserVersionEnvironmentKey}% %GarmeVan-Browser%";
        break;

      case UserAgentModificationType.Custom:
        // A custom value is passed through Expand as well, so it may contain variable markers.
        ua = cfg.Custom;
        break;

      default:
      case UserAgentModificationType.Default:
        ua = $"%{browserVersionEnvironmentKey}%";
        break;
    }

    string result;
    try
    {
      result = this.environment.Expand(ua);
      this.logger.Info(revisionKey + ": Using user agent: " + result);
    }
    catch
    {
      result = this.environment.GetWellKnownVariable(browserVersionEnvironmentKey).ToObject<string>();
      this.logger.Warn(revisionKey + ": Using configured user agent failed: " + ua);
    }

    return result;
  }

  /// <summary>
  /// Returns the input unchanged when web search is off; otherwise fills the configured template
  /// with the escaped query text.
  /// </summary>
  public string GetSearchQueryUrl(string value)
  {
    if (!this.config.System.Browser.WebSearchEnabled)
    {
      return value;
    }

    var template = this.config.System.Browser.WebSearchTemplate;
    if (template.Contains("%s"))
    {
      // backwards compatibility: replace %s with url posted properly escaped
      return template.Replace("%s", Uri.EscapeDataString(value));
    }

    // Braces in the template become parentheses before expansion; variables available are lang,
    // Lang, .lang, .Lang and .querytext. Example: for "de-CH" these give "de-CH", "DE-CH", "de"
    // and "DE".
    template = template.Replace('{', '(').Replace('}', ')');
    var language = this.localization.CurrentLanguage;
    var languageShort = language.Split('-')[0];
    var replacementVariableHandler = new DictionaryVariableHandler(new Dictionary<string, JToken>
                                                                   {
                                                                     { "lang", language },
                                                                     { "Lang", language.ToUpperInvariant() },
                                                                     { ".lang", languageShort },
                                                                     { ".Lang", languageShort.ToUpperInvariant() },
                                                                     { ".querytext", Uri.EscapeDataString(value) }
                                                                   }, false);
    // System environment path variables are not expanded here, so only the variables listed above
    // and the environment's own handlers apply.
    return this.environment.Expand(template, new ExpandOptions { AdditionalVariableHandlers = new[] { replacementVariableHandler }, ExpandSystemEnvironmentPathVariables = false });
  }

  /// <summary>
  /// Returns a redirect URL when the navigation must be blocked and null when it may proceed;
  /// about: URLs are always allowed.
  /// </summary>
  public string CheckNavigationRestriction(NavigationRestrictionCheckSettings settings, bool forEdge, ITab tab)
  {
    if (settings.Url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
    {
      return null;
    }

    // Normalizes the ancestor frame list in the caller's settings: null becomes empty, duplicates
    // are removed and the target URL itself is dropped, so a frame cannot allow itself as its own
    // parent.
    settings.TopToTargetFrameUrls = settings.TopToTargetFrameUrls?.Distinct()?.Except(new[] { settings.Url })?.ToArray() ?? Array.Empty<string>();
    if (!settings.IgnoreSchemeBlocker && this.config.WebFilter.SchemeFilter.Enabled && this.schemeBlocker.MustBlockUrl(settings.Url))
    {
      // apply blocking, get a redirection URL and fire a notification
      var restriction = new SchemeBlockNotifier(this.schemeBlocker, this, settings.Url, settings.IsMainFrame, forEdge, tab);
      // Notifications are optional, but the redirect URL is returned either way.
      if (settings.AllowBlockNotifications)
      {
        restriction.FireNotification();
      }

      return restriction.RedirectUrl;
    }

    var mustBlockUrlFromClassification = !settings.IgnoreSiteClassificator && this.config.WebFilter.ContentFilter.Enabled;
    if (mustBlockUrlFromClassification)
    {
      // Classification is skipped for the target when any ancestor frame URL is excluded from
      // classification and the option is on.
      if (this.config.WebFilter.ContentFilter.IgnoreSubFramesWhenParentIsAllowed && settings.TopToTargetFrameUrls.Any(url => this.siteClassificator.MustExcludeUrlFromClassification(url)))
      {
        mustBlockUrlFromClassification = false;
      }

      if (mustBlockUrlFromClassification)
      {
        var classification = this.siteClassificator.ClassificateUrl(settings.Url);
        if (!classification.IsAccessAllowed)
        {
          // apply blocking, get a redirection URL and fire a notification
          var restriction = new BlockedSiteNotification(this.siteClassificator, classification, this, settings.Url, settings.IsMainFrame, forEdge, tab);
          if (settings.AllowBlockNotifications)
          {
            restriction.FireNotification();
          }

          return restriction.RedirectUrl;
        }
      }
    }

    var mustBlockUrlFromFilter = !settings.IgnoreUrlBlocker && this.config.WebFilter.UrlFilter.Enabled;
    if (mustBlockUrlFromFilter)
    {
      if (this.config.WebFilter.UrlFilter.IgnoreSubFramesWhenParentIsAllowed)
      {
        // A null filter does not match { Block: false }, so only an ancestor with an explicit
        // non-blocking filter turns off URL filtering for the target.
        if (settings.TopToTargetFrameUrls.Select(url => this.urlBlocker.GetFilterForUrl(url)).Any(af => af is { Block: false }))
        {
          mustBlockUrlFromFilter = false;
        }
      }

      if (mustBlockUrlFromFilter && this.urlBlocker.MustBlockUrl(settings.Url))
      {
        // apply blocking, get a redirection URL and fire a notification
        var restriction = new BlockedUrlNotification(this.urlBlocker, settings.FrameName, this, settings.Url, settings.IsMainFrame, forEdge, tab);
        if (settings.AllowBlockNotifications)
        {
          restriction.FireNotification();
        }

        return restriction.RedirectUrl;
      }
    }

    return null;
  }

  /// <summary>
  /// Applies the same ancestor rules as CheckNavigationRestriction without checking the target
  /// itself, and returns true when either the classification or the URL filter would be skipped
  /// because of an allowed parent.
  /// </summary>
  public bool CheckParentFrameIsExplicitlyAllowed(NavigationRestrictionCheckSettings settings)
  {
    settings.TopToTargetFrameUrls = settings.TopToTargetFrameUrls?.Distinct()?.Except(new[] { settings.Url })?.ToArray() ?? Array.Empty<string>();

    var mustBlockUrlFromClassification = !settings.IgnoreSiteClassificator && this.config.WebFilter.ContentFilter.Enabled;
    if (mustBlockUrlFromClassification &&
        this.config.WebFilter.ContentFilter.IgnoreSubFramesWhenParentIsAllowed &&
        settings.TopToTargetFrameUrls.Any(url => this.siteClassificator.MustExcludeUrlFromClassification(url)))
    {
      return true;
    }

    var mustBlockUrlFromFilter = !settings.IgnoreUrlBlocker && this.config.WebFilter.UrlFilter.Enabled;
    if (mustBlockUrlFromFilter && this.config.WebFilter.UrlFilter.IgnoreSubFramesWhenParentIsAllowed && settings.TopToTargetFrameUrls.Select(url => this.urlBlocker.GetFilterForUrl(url)).Any(af => af is { Block: false }))
    {
      return true;
    }

    return false;
  }

  public string AcceptLanguageHeaderValue => this.GetAcceptLanguageHeaderValue(allowProbabilities: true);

  public string AcceptLanguageHeaderValueWithNoPropabilities => this.GetAcceptLanguageHeaderValue(allowProbabilities: false);

  /// <summary>
  /// Lists the current language, its primary subtag, then the fallback language and its subtag when
  /// the fallback differs (case-sensitive compare). Entries equal to the string "null" are removed.
  /// Example: "de-CH" with fallback "en-US" gives "de-CH,de;q=0.75,en-US;q=0.5,en;q=0.25", or
  /// "de-CH,de,en-US,en" without probabilities.
  /// </summary>
  private string GetAcceptLanguageHeaderValue(bool allowProbabilities)
  {
    var list = new List<string>();
    var currentLanguage = this.localization.CurrentLanguage;
    var currentLanguageSplit = currentLanguage.Split('-');
    list.Add(currentLanguage);
    if (currentLanguageSplit.Length > 1)
    {
      list.Add(currentLanguageSplit[0]);
    }

    var fallbackLanguage = this.localization.FallbackLanguage;
    if (currentLanguage != fallbackLanguage)
    {
      list.Add(fallbackLanguage);
      var fallbackLanguageSplit = fallbackLanguage.Split('-');
      if (fallbackLanguageSplit.Length > 1)
      {
        list.Add(fallbackLanguageSplit[0]);
      }
    }

    var filteredLanguages = list.Where(culture => culture != "null").ToArray(); // ToArray will enumerate and keep the order we just determined
    return string.Join(",", filteredLanguages.Select((culture, index) => FormatLanguageTag(culture, index)));

    string FormatLanguageTag(string language, int index) => AppendQualityValue(language, index, filteredLanguages.Length);
    string AppendQualityValue(string language, int index, int count)
    {
      // The quality is 1 - index/count, so the first entry always gets 1 and is written without a
      // q value.
      var quality = allowProbabilities ? 1f - index / (float)count : 1f;
      if (quality >= 1f)
      {
        return language;
      }

      return language + ";q=" + quality.ToString(CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// Uri.TryCreate only accepts absolute URLs; ParseQueryString decodes the originalUrl value, and
  /// an empty value or an exception gives null; url is not reassigned.
  /// </summary>
  private static string GetOriginalErrorPageUrl(ref string url)
  {
    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
    {
      return null;
    }

    try
    {
      const string originalUrlParameter = "originalUrl";
      var originalSiteUrl = System.Web.HttpUtility.ParseQueryString(uri.Query)[originalUrlParameter];
      return !string.IsNullOrEmpty(originalSiteUrl) ? originalSiteUrl : null;
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// An empty revision key makes the Electron log lines start with ": ".
  /// </summary>
  private string GenerateElectronUserAgent() => this.GenerateCustomUserAgent(string.Empty, WellKnownEnvironmentVariables.DefaultElectronUserAgent);

  private string GenerateEdgeWebView2UserAgent() => this.GenerateCustomUserAgent("GarmeVan-Browser2", WellKnownEnvironmentVariables.DefaultEdgeUserAgent);
}
