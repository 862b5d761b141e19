/*
 * Vertical menu placements; the default value 0 is Auto, and Top is 4.
 */
namespace GarmeVan.Configuration
{
    public enum MenuVerticalPlacement
    {
        Auto,
        Bottom,
        Center,
        Inside,
        Top
    }
}
