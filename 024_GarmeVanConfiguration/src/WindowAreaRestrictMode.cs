/*
 * Area restriction modes; Ignore is 0 and Hide is 4.
 */
namespace GarmeVan.Configuration
{
    public enum WindowAreaRestrictMode
    {
        Ignore,
        KeepInArea,
        LockToArea,
        Inside,
        Hide
    }
}
