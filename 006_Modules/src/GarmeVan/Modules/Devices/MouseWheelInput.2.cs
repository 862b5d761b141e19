/*
 * Wheel input record that adds the wheel axis and a fractional tick count.
 */
namespace GarmeVan.Modules.Devices
{
    public class MouseWheelInput : MouseInput
    {
        public bool IsHorizontalWheel;
        public float WheelTicks;
    }
}
