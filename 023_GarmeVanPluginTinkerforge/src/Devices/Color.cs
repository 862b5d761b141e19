/*
 * Streams color and color temperature from a Color bricklet. Both callbacks run every 100 ms. Each
 * raises its own RPC event, then emits a ColorSensorData that combines the reported value with a
 * fresh read of the other through the RPC properties. ColorRGBC carries the four raw channels as
 * the bricklet returns them.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class ColorRGBC
    {
        /// <summary>
        /// Leaves all four channels at 0.
        /// </summary>
        public ColorRGBC()
        {

        }
        public ColorRGBC(int r, int g, int b, int c)
        {
            R = r;
            G = g;
            B = b;
            C = c;
        }

        public int R;
        public int G;
        public int B;
        public int C;
    }

    public class ColorSensorData
    {
        public int ColorTemperature;
        public ColorRGBC Color;
    }

	[Device("Tinkerforge.Color")]
	public class Color : TinkerforgeSensor<ColorSensorData, global::Tinkerforge.BrickletColor>
	{
		[RPC]
		public event ColorTemperatureChangedEventHandler ColorTemperatureChanged;
		[RPC]
		public event ColorChangedEventHandler ColorChanged;

		public Color(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();

			bricklet.ColorCallback += this.Bricklet_ColorCallback;
			bricklet.ColorTemperature += this.Bricklet_ColorTemperature;

			bricklet.SetColorCallbackPeriod(100);
			bricklet.SetColorTemperatureCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.SetColorCallbackPeriod(0);
			bricklet.SetColorTemperatureCallbackPeriod(0);
			bricklet.ColorCallback -= this.Bricklet_ColorCallback;
			bricklet.ColorTemperature -= this.Bricklet_ColorTemperature;

			base.OnStop();
		}

		[RPC]
		public int ColorTemperature => bricklet.GetColorTemperature();

		[RPC]
		public ColorRGBC CurrentColor
		{
			get
			{
				// GetColor hands back the four channels through out parameters. Each access makes
				// one bricklet call and builds a new ColorRGBC.
				bricklet.GetColor(out int r, out int g, out int b, out int c);
				return new ColorRGBC(r,g,b,c);
			}
		}
		

		private void Bricklet_ColorTemperature(global::Tinkerforge.BrickletColor sender, int colorTemperature)
		{
			ColorTemperatureChanged?.Invoke(colorTemperature);
			// CurrentColor queries the bricklet here, so the color in this record is read now
			// rather than taken from the last color callback.
			FireDataGenerated(new ColorSensorData() { ColorTemperature = colorTemperature, Color = this.CurrentColor });
		}

		private void Bricklet_ColorCallback(global::Tinkerforge.BrickletColor sender, int r, int g, int b, int c)
		{
			// The same instance goes to both the RPC event and the sensor record.
			ColorRGBC color = new ColorRGBC(r, g, b, c);
			ColorChanged?.Invoke(color);
			// ColorTemperature is a synchronous bricklet read made inside this callback.
			FireDataGenerated(new ColorSensorData() { ColorTemperature = this.ColorTemperature, Color = color });
		}
	}
}
