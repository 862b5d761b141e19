/*
 * Holds authentication settings as plain read-write properties over private fields. There is no
 * validation and no constructor, so Enabled starts false, Mode starts at the enum's zero value,
 * and both arrays start null.
 */
namespace GarmeVan.Configuration
{
    public class AuthenticationConfig
    {
        private bool enabled;
        private AuthenticationMode mode;
        /// <summary>
        /// The getters return the stored arrays themselves, so changing an element of a returned
        /// array changes this object's state.
        /// </summary>
        private AuthenticationUserListConfig[] userLists;
        private AuthenticationUserConfig[] users;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        public AuthenticationMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        public AuthenticationUserListConfig[] UserLists
        {
            get
            {
                return userLists;
            }
            set
            {
                userLists = value;
            }
        }

        public AuthenticationUserConfig[] Users
        {
            get
            {
                return users;
            }
            set
            {
                users = value;
            }
        }
    }
}
