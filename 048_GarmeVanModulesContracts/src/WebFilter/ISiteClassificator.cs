using System.Threading.Tasks;

using JsonRPC;

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    [RPC("garmeVan.webFilter.siteClassificator")]
    public interface ISiteClassificator : IGarmeVanModule
    {
        /// <summary>
        /// Occurs when a site has been blocked by the website classification.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        event SiteClassificationEventHandler SiteNotAllowed;

        /// <summary>
        /// Gets or sets whether the server will also classificate the domain (e.g. downloadofpornos.com is in the porn category).
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        bool ClassificateWebSiteDomains { get; set; }

        /// <summary>
        /// Gets or sets whether the server will also classificate the site content (e.g. the content has has the keyword "porn", so block the site).
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        bool ClassificateWebSiteKeywords { get; set; }

        [RPC(CacheType = CacheType.Never)]
        bool Enabled { get; set; }

        [RPC(CacheType = CacheType.Never)]
        string[] ForbiddenWebSiteClassificationCategories { get; set; }

        [RPC(CacheType = CacheType.Never)]
        bool ShowBlockDialog { get; set; }

        [RPC(CacheType = CacheType.Never)]
        Classification ClassificateSite(string parentUrl, string url, string title, string metaKeys, string body);

        [RPC(CacheType = CacheType.Never)]
        Task<Classification> ClassificateSiteAsync(string parentUrl, string url, string title, string metaKeys, string body);

        /// <summary>
        /// Classificates a URL via our web solution.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>
        /// The classification.
        /// </returns>
        [RPC(CacheType = CacheType.Never)]
        Classification ClassificateUrl(string url);

        [RPC(CacheType = CacheType.Never)]
        UrlFilter[] ExcludeClassificationUrlFilters { get; }

        [RPC(CacheType = CacheType.Never)]
        bool MustExcludeUrlFromClassification(string url);

        [RPC(CacheType = CacheType.Never)]
        void AddExcludeClassificationUrlFilter(UrlFilter filter);

        [RPC(CacheType = CacheType.Never)]
        void RemoveExcludeClassificationUrlFilter(UrlFilter filter);

        [RPC(CacheType = CacheType.Never)]
        void ClearExcludeClassificationUrlFilters();

        [RPC(CacheType = CacheType.Never)]
        void AddCustomKeyword(string keyword, bool block, bool parseTitle, bool parseMetaTag, bool parseUrl, bool parseBody);

        [RPC(CacheType = CacheType.Never)]
        void FireSiteBlocked(string url, Classification classification, ITab tab);
    }
}
