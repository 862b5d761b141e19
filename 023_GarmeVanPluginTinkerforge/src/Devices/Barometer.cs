/*
 * Streams air pressure and altitude from a Barometer bricklet. OnStart hooks both callbacks and
 * sets each to 100 ms. Each callback raises its own RPC event, then emits one BarometerSensorData
 * that pairs the reported value with a fresh read of the other one from the bricklet, so every
 * record holds both values. OnStop sets both periods to 0 before detaching the handlers.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Shared by Barometer and BarometerV2. Temperature is nullable because only BarometerV2 fills
    /// it.
    /// </summary>
    public class BarometerSensorData
    {
        public int AirPressure;
        public int Altitude;
        public int? Temperature;
    }

	[Device("Tinkerforge.Barometer")]
	public class Barometer : TinkerforgeSensor<BarometerSensorData, global::Tinkerforge.BrickletBarometer>
	{
		[RPC]
		public event AltitudeChangedEventHandler2 AltitudeChanged;
		[RPC]
		public event AirPressureChangedEventHandler AirPressureChanged;

		public Barometer(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();

			bricklet.AirPressure += this.Bricklet_AirPressure;
			bricklet.Altitude += this.Bricklet_Altitude;

			// Both periods are set only after both handlers are attached.
			bricklet.SetAirPressureCallbackPeriod(100);
			bricklet.SetAltitudeCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.SetAirPressureCallbackPeriod(0);
			bricklet.SetAltitudeCallbackPeriod(0);
			bricklet.AirPressure -= this.Bricklet_AirPressure;
			bricklet.Altitude -= this.Bricklet_Altitude;

			base.OnStop();
		}

		[RPC]
		public int Altitude => bricklet.GetAltitude();

		[RPC]
		public int AirPressure => bricklet.GetAirPressure();
		

		private void Bricklet_Altitude(global::Tinkerforge.BrickletBarometer sender, int altitude)
		{
			AltitudeChanged?.Invoke(altitude);
			// The air pressure comes from a synchronous bricklet read inside the callback.
			// Temperature stays null.
			FireDataGenerated(new BarometerSensorData() { Altitude = altitude, AirPressure = this.AirPressure });
		}

		private void Bricklet_AirPressure(global::Tinkerforge.BrickletBarometer sender, int airPressure)
		{
			AirPressureChanged?.Invoke(airPressure);
			// Mirror of the altitude handler: the reported pressure is stored, and altitude is
			// fetched from the bricklet now.
			FireDataGenerated(new BarometerSensorData() { AirPressure = airPressure, Altitude = this.Altitude });
		}
	}
}
