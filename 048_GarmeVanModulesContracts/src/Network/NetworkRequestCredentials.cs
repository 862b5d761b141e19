/*
 * Holds a user name, password and domain as plain strings behind pass-through properties; all
 * three are null until set and none is checked.
 */
namespace GarmeVan.Modules.Contracts.Network
{
    public class NetworkRequestCredentials
    {
        private string _userName;
        private string _password;
        private string _domain;
        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        public string Password
        {
            get => _password;
            set => _password = value;
        }

        public string Domain
        {
            get => _domain;
            set => _domain = value;
        }
    }
}
