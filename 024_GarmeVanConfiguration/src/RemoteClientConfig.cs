namespace GarmeVan.Configuration
{
    /// <summary>
    /// Settings for a remote client (e.g. a GarmeVan device).
    /// </summary>
    public class RemoteClientConfig
    {
        #region Field(s)

        private RemoteClientGeoPositionConfig _geoPosition;

        #endregion

        #region Property

        /// <summary>
        /// Settings for the geo position service.
        /// </summary>
        public RemoteClientGeoPositionConfig GeoPosition
        {
            get
            {
                return _geoPosition;
            }
            set
            {
                _geoPosition = value;
            }
        }

        #endregion
    }
}
