/*
 * Says whether notification icons are shown and carries an optional array of filters for them.
 */
using GarmeVan.Common.Module;
using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
    public class NotificationIconsConfig
    {
        public NotificationIconFilter[]? Filters
        {
            get;
            set;
        }
        public bool Show
        {
            get;
            set;
        }
    }
}
