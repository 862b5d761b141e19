/*
 * Gathers the values for registering a machine. The constructor sets host, machine and user names
 * and decides whether the credential is a password or a JWT, blanking the other; the address
 * fields start empty, the port at 8086 and certificate validation on, and all remain public fields
 * callers may change.
 */
namespace GarmeVan.SiteRemote
{
    public sealed class RegistrationInput
    {
        public string City = string.Empty;
        public string Country = string.Empty;
        public string HouseNumber = string.Empty;
        public string HostName = null;
        public string MachineName = null;
        public string MobileNumber = string.Empty;
        public string Notes = string.Empty;
        public string Password;
        public int Port = 8086;
        public string PostalCode = string.Empty;
        public string State = string.Empty;
        public string StreetAddress = string.Empty;
        public string UserName;
        public bool ValidateServerCertificate = true;
        public string JwtToken;

        public RegistrationInput(string hostName, string machineName, string userName, string passwordOrJwtToken, RegistrationInputType type)
        {
            HostName = hostName;
            MachineName = machineName;
            UserName = userName;

            // Any type other than Jwt stores the credential as a password.
            if (type == RegistrationInputType.Jwt)
            {
                JwtToken = passwordOrJwtToken;
                Password = string.Empty;
            }
            else
            {
                Password = passwordOrJwtToken;
                JwtToken = string.Empty;
            }
        }
    }
}
