namespace GarmeVan.Configuration
{
    /// <summary>
    /// Settings for the connection between GarmeVan and Remote Access App.
    /// </summary>
    public class RemoteControlConnectionConfig
    {
        #region Field(s)

        private string _accessToken;

        #endregion

        #region Property

        /// <summary>
        /// Determines the authentication of the Remote Control Server. If both access tokens match the session is accepted. If the client token (from RemoteAccess) is empty the server token is ignored.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
            set
            {
                _accessToken = value;
            }
        }

        #endregion
    }
}
