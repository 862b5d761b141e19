namespace GarmeVan.Configuration
{
    /// <summary>
    /// Proxy settings for the GarmeVan Runtime.
    /// </summary>
    public class ProxyConfig
    {
        #region Field(s)

        private bool _enabled;
        private ProxySchemeConfig _ftpProxy;
        private ProxySchemeConfig _httpProxy;
        private ProxySchemeConfig _httpsProxy;
        private string _pacFileUrl;
        private string _proxyBypassRules;
        private bool _schemeSpecificProxies;
        private ProxySchemeConfig _socksProxy;

        #endregion

        #region Property

        /// <summary>
        /// Indicates that the new settings (if any) are in effect. If false the previous setting are effective.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Proxy server configuration for FTP connections.
        /// </summary>
        public ProxySchemeConfig Ftp
        {
            get
            {
                return _ftpProxy;
            }
            set
            {
                _ftpProxy = value;
            }
        }

        /// <summary>
        /// Proxy server configuration for HTTP connections.
        /// </summary>
        public ProxySchemeConfig Http
        {
            get
            {
                return _httpProxy;
            }
            set
            {
                _httpProxy = value;
            }
        }

        /// <summary>
        /// Proxy server configuration for HTTPS connections.
        /// </summary>
        public ProxySchemeConfig Https
        {
            get
            {
                return _httpsProxy;
            }
            set
            {
                _httpsProxy = value;
            }
        }

        /// <summary>
        /// Specifies PAC file url for proxy script file.
        /// </summary>
        public string PacFileUrl
        {
            get
            {
                return _pacFileUrl;
            }
            set
            {
                _pacFileUrl = value;
            }
        }

        /// <summary>
        /// Specifies FTP/HTTPS/HTTPS/Socks protocol URLs as hostnames.
        /// </summary>
        public string ProxyBypassRules
        {
            get
            {
                return _proxyBypassRules;
            }
            set
            {
                _proxyBypassRules = value;
            }
        }

        /// <summary>
        /// Indicates whether the new setting are scheme specific proxies (otherwise they are global).
        /// </summary>
        public bool SchemeSpecificProxies
        {
            get
            {
                return _schemeSpecificProxies;
            }
            set
            {
                _schemeSpecificProxies = value;
            }
        }

        /// <summary>
        /// Proxy server configuration for SOCKS connections.
        /// </summary>
        public ProxySchemeConfig Socks
        {
            get
            {
                return _socksProxy;
            }
            set
            {
                _socksProxy = value;
            }
        }

        #endregion
    }
}
