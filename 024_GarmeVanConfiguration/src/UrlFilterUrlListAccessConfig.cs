/*
 * Holds the FilterBehavior chosen for a URL list's access.
 */
namespace GarmeVan.Configuration
{
    public class UrlFilterUrlListAccessConfig
    {
        #region Properties

        public FilterBehavior Choice { get; set; }

        #endregion
    }
}
