/*
 * Streams air pressure, altitude and temperature from a Barometer 2.0 bricklet through the
 * configurable callback API. Each of the three callbacks runs at 100 ms and reports only on
 * change. Every callback raises its matching RPC event, then emits a BarometerSensorData that
 * holds the reported value plus the other two read synchronously from the bricklet. If all three
 * callbacks fire in one period, three separate records are emitted.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
	[Device("Tinkerforge.BarometerV2")]
	public class BarometerV2 : TinkerforgeSensor<BarometerSensorData, global::Tinkerforge.BrickletBarometerV2>
	{
		[RPC]
		public event AltitudeChangedEventHandler2 AltitudeChanged;
		[RPC]
		public event AirPressureChangedEventHandler AirPressureChanged;
		[RPC]
		public event TemperatureChangedEventHandler TemperatureChanged;
		public BarometerV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			bricklet.AirPressureCallback += this.Bricklet_AirPressure;
			bricklet.AltitudeCallback += this.Bricklet_Altitude;
			bricklet.TemperatureCallback += this.Bricklet_TemperatureCallback;
			// Arguments: 100 ms period, value has to change, and option 'x' with zero min and max
			// so no threshold applies. The same settings are used for all three callbacks.
			bricklet.SetAirPressureCallbackConfiguration(100, true, 'x', 0, 0);
			bricklet.SetAltitudeCallbackConfiguration(100, true, 'x', 0, 0);
			bricklet.SetTemperatureCallbackConfiguration(100, true, 'x', 0, 0);
		}

		protected override void OnStop()
		{
			// A period of 0 stops each callback; the handlers are detached only after all three
			// are stopped.
			bricklet.SetAirPressureCallbackConfiguration(0, true, 'x', 0, 0);
			bricklet.SetAltitudeCallbackConfiguration(0, true, 'x', 0, 0);
			bricklet.SetTemperatureCallbackConfiguration(0, true, 'x', 0, 0);
			bricklet.AirPressureCallback -= this.Bricklet_AirPressure;
			bricklet.AltitudeCallback -= this.Bricklet_Altitude;
			bricklet.TemperatureCallback -= this.Bricklet_TemperatureCallback;

			base.OnStop();
		}

		[RPC]
		public int Temperature => bricklet.GetTemperature();

		[RPC]
		public int Altitude => bricklet.GetAltitude();

		[RPC]
		public int AirPressure => bricklet.GetAirPressure();


		private void Bricklet_TemperatureCallback(global::Tinkerforge.BrickletBarometerV2 sender, int temperature)
		{
			TemperatureChanged?.Invoke(temperature);
			// Altitude and AirPressure are each a bricklet call, so one temperature callback costs
			// two extra device reads.
			FireDataGenerated(new BarometerSensorData() { Temperature = temperature, Altitude = this.Altitude, AirPressure = this.AirPressure });
		}
		private void Bricklet_Altitude(global::Tinkerforge.BrickletBarometerV2 sender, int altitude)
		{
			AltitudeChanged?.Invoke(altitude);
			FireDataGenerated(new BarometerSensorData() { Altitude = altitude, AirPressure = this.AirPressure, Temperature = this.Temperature });
		}

		private void Bricklet_AirPressure(global::Tinkerforge.BrickletBarometerV2 sender, int airPressure)
		{
			AirPressureChanged?.Invoke(airPressure);
			FireDataGenerated(new BarometerSensorData() { AirPressure = airPressure, Altitude = this.Altitude, Temperature = this.Temperature });
		}
	}
}
