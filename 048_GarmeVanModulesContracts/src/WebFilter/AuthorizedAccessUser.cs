/*
 * Holds a user's name, plain-text password and key-derivation data, with DerivedKeyInfo created at
 * construction.
 */
using Newtonsoft.Json;
using GarmeVan.Common.Contracts;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    public class AuthorizedAccessUser
    {
        public DerivedKeyInfo DerivedKeyInfo = new DerivedKeyInfo();
        public string Name;
        public string PlainTextPassword;
    }
}
