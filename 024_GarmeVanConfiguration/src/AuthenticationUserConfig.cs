/*
 * Pairs a username with a password. Both are stored exactly as assigned and are null until set.
 */
namespace GarmeVan.Configuration
{
    public class AuthenticationUserConfig
    {
        /// <summary>
        /// Typed as object, so any value can be assigned, and no conversion to text happens here.
        /// </summary>
        private object password;
        private string username;

        public object Password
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

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }
    }
}
