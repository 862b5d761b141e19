/*
 * Defines mouse input kinds and the abstract base holding type, pointer flag and coordinates.
 */
namespace GarmeVan.Modules.Devices
{
    public enum MouseInputType
    {
        Move,
        Button,
        HorizontalWheel,
        VerticalWheel
    }

    public abstract class MouseInput
    {
        public MouseInputType Type;

        public bool IsPointerEvent = false;

        public int X, Y;
    }
}
