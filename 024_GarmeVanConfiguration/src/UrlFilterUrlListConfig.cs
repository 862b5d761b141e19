/*
 * Describes one URL list: its Path, an Access setting and an authentication flag.
 */
namespace GarmeVan.Configuration
{
    public class UrlFilterUrlListConfig
    {
        #region Properties

        public UrlFilterUrlListAccessConfig Access { get; set; }

        public bool Authentication { get; set; }

        public string Path { get; set; }

        #endregion
    }
}
