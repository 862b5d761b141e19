namespace GarmeVan.Modules.Devices
{
    public class MouseButtonInput : MouseInput
    {
        public bool IsButtonDown;
        public bool IsButtonUp;
        public bool IsDoubleClick;
        public int ButtonIndex;

        public MouseButtonInput()
        {
            Type = MouseInputType.Button;
        }
    }
}
