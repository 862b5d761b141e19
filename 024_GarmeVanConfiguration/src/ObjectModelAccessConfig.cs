/*
 * Carries the URL filters listed as having object-model permissions.
 */
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class ObjectModelAccessConfig
    {
        public UrlFilter[]? UrlsWithPermissions
        {
            get;
            set;
        }
    }
}
