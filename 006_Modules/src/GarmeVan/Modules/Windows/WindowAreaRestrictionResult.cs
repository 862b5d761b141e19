/*
 * Lists outcomes of a window area restriction; Unknown comes first, so it is the default value
 * zero.
 */
namespace GarmeVan.Modules.Windows
{
    public enum WindowAreaRestrictionResult
    {
        Unknown,
        NoActionNeeded,
        SizeOrPositionChanged,
    }
}
