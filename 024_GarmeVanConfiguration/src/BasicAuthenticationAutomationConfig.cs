/*
 * Holds a user name and a password alongside a URL filter. All three are null until assigned and
 * are stored without checks.
 */
namespace GarmeVan.Configuration
{
    public class BasicAuthenticationAutomationConfig
    {
        private UrlFilter filter;
        /// <summary>
        /// Kept as a plain string, unlike AuthenticationUserConfig.Password, which is typed object.
        /// </summary>
        private string password;
        private string userName;

        public UrlFilter Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }
    }
}
