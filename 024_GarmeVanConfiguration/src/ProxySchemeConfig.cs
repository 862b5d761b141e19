using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// Proxy settings for a scheme type.
    /// </summary>
    public class ProxySchemeConfig
    {
        #region Field(s)

        private string _host;
        private long _port;

        #endregion

        #region Property

        /// <summary>
        /// Default value is null.
        /// </summary>
        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        /// <summary>
        /// Default value is 0.
        /// </summary>
        public long Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        #endregion
    }
}
