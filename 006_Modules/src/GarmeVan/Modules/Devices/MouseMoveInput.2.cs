namespace GarmeVan.Modules.Devices
{
	public class MouseMoveInput : MouseInput
	{
		public MouseMoveInput()
		{
			Type = MouseInputType.Move;
		}
	}
}
