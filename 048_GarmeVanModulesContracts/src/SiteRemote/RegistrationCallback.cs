/*
 * Declares a callback that receives a registration error and the registration data.
 */
using GarmeVan.SiteRemote;

namespace GarmeVan.Modules.Contracts.SiteRemote
{
    public delegate void RegistrationCallback(RegistrationError error, RegistrationData data);
}
