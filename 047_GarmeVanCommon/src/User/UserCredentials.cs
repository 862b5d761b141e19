/*
 * Carries a password alongside the account name, and JSON serialization fails without it.
 */
using Newtonsoft.Json;

namespace GarmeVan.Common.User
{
    public class UserCredentials : UserInfo
    {
        public UserCredentials(string userName, string password, string domain = null) : base(userName, domain, false)
        {
            Password = password;
        }

        [JsonProperty(Required = Required.Always)]
        public string Password { get; private set; }
    }
}
