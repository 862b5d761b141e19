/*
 * Declares an unregistration callback with the same parameters as RegistrationCallback.
 */
using GarmeVan.SiteRemote;

namespace GarmeVan.Modules.Contracts.SiteRemote
{
    public delegate void UnregistrationCallback(RegistrationError error, RegistrationData data);
}
