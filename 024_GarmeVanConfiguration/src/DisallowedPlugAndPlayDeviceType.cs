/*
 * Plug and play device kinds to disallow; the default value 0 is NewDevices, not None.
 */
namespace GarmeVan.Configuration
{
    public enum DisallowedPlugAndPlayDeviceType
    {
        NewDevices,
        None,
        StorageDevices
    }
}
