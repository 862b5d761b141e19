/*
 * Filter behaviors; the default value 0 is Deny, while Unrestricted is 3.
 */
namespace GarmeVan.Configuration
{
    public enum FilterBehavior
    {
        Deny,
        Grant,
        RestrictedBrowsing,
        Unrestricted
    }
}
