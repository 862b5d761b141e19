namespace GarmeVan.Configuration
{
    /// <summary>
    /// Settings for the geo position service.
    /// </summary>
    public class RemoteClientGeoPositionConfig
    {
        #region Field(s)

        private bool _enableLogging;
        private long _updateIntervalInSeconds;
        private bool _updateLastPosition;

        #endregion

        #region Property

        /// <summary>
        /// Enables logging of the geo position service.
        /// </summary>
        public bool EnableLogging
        {
            get
            {
                return _enableLogging;
            }
            set
            {
                _enableLogging = value;
            }
        }

        /// <summary>
        /// Update interval in seconds.
        /// </summary>
        public long UpdateIntervalInSeconds
        {
            get
            {
                return _updateIntervalInSeconds;
            }
            set
            {
                _updateIntervalInSeconds = value;
            }
        }

        /// <summary>
        /// Indicates if a check for a new geolocation should be perfomed before a remote access session is requested.
        /// </summary>
        public bool UpdateLastPosition
        {
            get
            {
                return _updateLastPosition;
            }
            set
            {
                _updateLastPosition = value;
            }
        }

        #endregion
    }
}
