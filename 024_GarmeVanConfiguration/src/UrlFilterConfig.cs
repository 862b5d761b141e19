/*
 * Settings for URL filtering: an enable switch, a default behavior, allowed and denied UrlFilter
 * lists, per-user URL grants, URL list entries, and flags for authentication, sub-frames and the
 * block dialog.
 */
namespace GarmeVan.Configuration
{
    public class UrlFilterConfig
    {
        #region Properties

        public bool Authentication { get; set; }

        public FilterBehavior DefaultBehavior { get; set; }

        public UrlFilter[] DeniedUrls { get; set; }

        public bool Enabled { get; set; }

        public UrlFilterUserUrlConfig[] GrantedForUsersUrls { get; set; }

        public UrlFilter[] GrantedUrls { get; set; }

        public bool IgnoreSubFramesWhenParentIsAllowed { get; set; }

        public bool ShowBlockDialog { get; set; }

        public UrlFilterUrlListConfig[] UrlListFilters { get; set; }
        
        #endregion
    }
}
