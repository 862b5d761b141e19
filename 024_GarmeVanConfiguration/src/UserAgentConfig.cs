/*
 * Picks how the user agent is modified and holds a custom string for it.
 */
namespace GarmeVan.Configuration
{
    public class UserAgentConfig
    {
        #region Properties

        public string Custom { get; set; }

        public UserAgentModificationType ModificationType { get; set; }

        #endregion
    }
}
