/*
 * Pairs one URL string with the user names it is granted to.
 */
namespace GarmeVan.Configuration
{
    public class UrlFilterUserUrlConfig
    {
        #region Properties

        public string Url { get; set; }

        public string[] Users { get; set; }

        #endregion
    }
}
