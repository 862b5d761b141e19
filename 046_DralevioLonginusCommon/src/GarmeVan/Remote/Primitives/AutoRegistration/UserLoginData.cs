/*
 * Carries login data for data-contract serialization. The password hash travels as Base64 text
 * under the member name "hash", while PasswordHash is a byte-array view that is not serialized.
 */
using System.Runtime.Serialization;

namespace GarmeVan.Remote.Primitives.AutoRegistration
{
    [DataContract]
    public class UserLoginData
    {
        [DataMember]
        public string Token { get; set; }        
        
        [DataMember]
        public string JwtToken { get; set; }

        [DataMember]
        public string Name { get; set; }

        [IgnoreDataMember]
        public byte[] PasswordHash
        {
            // Each read decodes the stored string again and returns a new array, so changing that
            // array does not change the stored hash. A malformed Base64 string throws
            // FormatException here.
            get
            {
                if (PasswordHashBase64 != null)
                {
                    return System.Convert.FromBase64String(PasswordHashBase64);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Setting null clears the Base64 text, so a later read returns null instead of an
                // empty array.
                PasswordHashBase64 = value != null ? System.Convert.ToBase64String(value) : null;
            }
        }

        [DataMember(Name = "hash")]
        public string PasswordHashBase64 { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
