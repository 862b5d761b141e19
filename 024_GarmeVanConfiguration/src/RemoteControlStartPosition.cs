/*
 * Corner start positions for remote control; the default value 0 is BottomLeft.
 */
namespace GarmeVan.Configuration
{
    public enum RemoteControlStartPosition
    {
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight
    }
}
