/*
 * Copies predefined cookies from the configuration into a WebView2 profile's cookie manager. Each
 * entry is checked, turned into a CoreWebView2Cookie with missing fields defaulted, and added or
 * updated. An entry that is invalid or throws is logged and skipped, so one bad entry doesn't stop
 * the rest.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using System;

internal static class WebViewCookieApplier
{
    public static void Apply(CoreWebView2Profile profile, GarmeVanConfig skConfig, ILogger logger)
    {
        // A missing link anywhere in the configuration chain gives null, which is handled the same
        // as an empty array: nothing to apply.
        var cookies = skConfig?.System?.Browser?.PredefinedCookies;
        if (cookies == null || cookies.Length == 0)
        {
            return;
        }

        var cookieManager = profile.CookieManager;
        foreach (var cookieCfg in cookies)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cookieCfg?.Url) || string.IsNullOrWhiteSpace(cookieCfg.Name))
                {
                    logger.Warn(Translations.WebView2_InvalidCookieCfg + JsonConvert.SerializeObject(cookieCfg));
                    continue;
                }

                // The URL must be absolute, because its parsed host is the fallback domain below.
                if (!Uri.TryCreate(cookieCfg.Url, UriKind.Absolute, out var uri))
                {
                    logger.Warn(Translations.WebView2_InvalidCookieUrl + cookieCfg.Url);
                    continue;
                }

                var domain = cookieCfg.HostOnly ? uri.Host : cookieCfg.Domain;
                if (string.IsNullOrWhiteSpace(domain))
                {
                    domain = uri.Host;
                }

                // A blank path defaults to "/", which covers the whole site.
                var path = string.IsNullOrWhiteSpace(cookieCfg.Path) ? "/" : cookieCfg.Path;
                CoreWebView2Cookie cookie = cookieManager.CreateCookie(cookieCfg.Name, cookieCfg.Value ?? string.Empty, domain, path);
                cookie.IsHttpOnly = cookieCfg.HttpOnly;
                cookie.IsSecure = cookieCfg.Secure;

                if (cookieCfg.ExpirationDate.HasValue)
                {
                    // ExpirationDate is read as Unix seconds and converted to UTC; without it,
                    // Expires keeps the value it had when the cookie was created.
                    cookie.Expires = DateTimeOffset.FromUnixTimeSeconds(cookieCfg.ExpirationDate.Value).UtcDateTime;
                }

                if (!string.IsNullOrWhiteSpace(cookieCfg.SameSite))
                {
                    // Matching is case-insensitive, so "Lax" and "LAX" both map to Lax; an unknown
                    // value only logs a warning and leaves SameSite unchanged.
                    switch (cookieCfg.SameSite.ToLowerInvariant())
                    {
                        case "no_restriction":
                            cookie.SameSite = CoreWebView2CookieSameSiteKind.None;
                            break;
                        case "lax":
                            cookie.SameSite = CoreWebView2CookieSameSiteKind.Lax;
                            break;
                        case "strict":
                            cookie.SameSite = CoreWebView2CookieSameSiteKind.Strict;
                            break;
                        case var unchanged when unchanged == StringResolver.GetString(-1889604563):
                            break;
                        default:
                            logger.Warn($"Unknown SameSite value '{cookieCfg.SameSite}' for cookie '{cookieCfg.Name}', falling back ot the default setting.");
                            break;
                    }
                }

                cookieManager.AddOrUpdateCookie(cookie);
            }
            catch (Exception ex)
            {
                // The serialized entry shows which configuration failed, alongside the exception.
                logger.Error(
                    $"Failed to apply predefined cookie {JsonConvert.SerializeObject(cookieCfg)}. {ex}"
                );
            }
        }
    }
}
