/*
 * Lists the dock positions an area can take, including Fill and None.
 */
namespace GarmeVan.Configuration
{


    public enum AreaDockType
    {
        Bottom,
        Fill,
        Left,
        None,
        Right,
        Top
    }
}
