namespace GarmeVan.Modules.Devices
{
    public class MouseWheelInput : MouseInput
    {
        public bool IsHorizontalWheel;
        public float WheelTicks;
    }
}
