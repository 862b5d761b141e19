/*
 * Nine floating keyboard positions in alphabetical order; BottomCenter is 0 and TopRight is 8.
 */
namespace GarmeVan.Configuration
{
    public enum VirtualKeyboardFloatingPosition
    {
        BottomCenter,
        BottomLeft,
        BottomRight,
        CenterCenter,
        CenterLeft,
        CenterRight,
        TopCenter,
        TopLeft,
        TopRight
    }
}
