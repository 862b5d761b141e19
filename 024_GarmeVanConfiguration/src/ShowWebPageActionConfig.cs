/*
 * Holds a Url and two flags, IsBrowser and Show, both false on a new instance while Url starts
 * null; the setters accept any string without checking that it is a valid address.
 */
namespace GarmeVan.Configuration
{
    public class ShowWebPageActionConfig
	{
        #region Fields (3)

        private bool isBrowser;
        private bool show;
        private string url;

        #endregion Fields

        #region Properties (3)

        public bool IsBrowser
        {
            get { return this.isBrowser; }
            set { this.isBrowser = value; }
        }

        public bool Show
        {
            get { return this.show; }
            set { this.show = value; }
        }

        public string Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        #endregion Properties
    }
}
