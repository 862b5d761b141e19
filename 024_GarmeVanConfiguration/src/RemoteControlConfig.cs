namespace GarmeVan.Configuration
{
    /// <summary>
    /// Remote control settings.
    /// </summary>
    public class RemoteControlConfig
    {
        #region Field(s)

        private RemoteControlClientServerConfig _clientServer;
        private RemoteControlConnectionConfig _connection;
        private bool _enabled;
        private RemoteControlUiConfig _ui;

        #endregion

        #region Property

        /// <summary>
        /// Settings for the client server communication.
        /// </summary>
        public RemoteControlClientServerConfig ClientServer
        {
            get
            {
                return _clientServer;
            }
            set
            {
                _clientServer = value;
            }
        }

        /// <summary>
        /// Settings for the connection between GarmeVan and Remote Access App.
        /// </summary>
        public RemoteControlConnectionConfig Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
            }
        }

        /// <summary>
        /// Indicates if the remote control should be supported.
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
        /// User interface settings.
        /// </summary>
        public RemoteControlUiConfig Ui
        {
            get
            {
                return _ui;
            }
            set
            {
                _ui = value;
            }
        }

        #endregion
    }
}
