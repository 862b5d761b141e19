/*
 * A plain data holder pairing a user name with site remote rights and derived password key
 * information.
 */
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.SiteRemote;

namespace GarmeVan.Modules.SiteRemote
{
    internal class OfflineUserData
    {
        public string Name { get; set; }
        public SiteRemoteUserRights Rights { get; set; }
        public DerivedKeyInfo PasswordInfo { get; set; }
    }
}
