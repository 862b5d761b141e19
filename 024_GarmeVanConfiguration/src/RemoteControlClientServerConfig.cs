namespace GarmeVan.Configuration
{
    /// <summary>
    /// Settings for the client server communication.
    /// </summary>
    public class RemoteControlClientServerConfig
    {
        #region Field(s)

        private long _idleTimeoutInSeconds;
        private long _sessionDurationInSeconds;
        private string _sessionEndedUrl;

        #endregion

        #region Property

        /// <summary>
        /// Time in seconds after which a remote session should be terminated if no user input occurs.
        /// </summary>
        public long IdleTimeoutInSeconds
        {
            get
            {
                return _idleTimeoutInSeconds;
            }
            set
            {
                _idleTimeoutInSeconds = value;
            }
        }

        /// <summary>
        /// Maximimum duration for a remote session.
        /// </summary>
        public long SessionDurationInSeconds
        {
            get
            {
                return _sessionDurationInSeconds;
            }
            set
            {
                _sessionDurationInSeconds = value;
            }
        }

        /// <summary>
        /// Specifies the URL to connect to when a session has ended.
        /// </summary>
        public string SessionEndedUrl
        {
            get
            {
                return _sessionEndedUrl;
            }
            set
            {
                _sessionEndedUrl = value;
            }
        }

        #endregion
    }
}
