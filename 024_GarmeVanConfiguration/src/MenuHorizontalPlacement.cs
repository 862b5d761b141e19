/*
 * Horizontal menu placements; the default value 0 is Auto, and Right is 4.
 */
namespace GarmeVan.Configuration
{
    public enum MenuHorizontalPlacement
    {
        Auto,
        Center,
        Inside,
        Left,
        Right
    }
}
