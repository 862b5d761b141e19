/*
 * Streams voltage from an Analog In 3.0 bricklet through the configurable callback API. Each
 * voltage callback raises VoltageChanged and emits an AnalogInV3SensorData with that single value.
 * Voltage can also be read on demand over RPC.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Record holding one voltage reading, exactly as passed by the bricklet callback.
    /// </summary>
    public class AnalogInV3SensorData
    {
        public int Voltage;
    }

	[Device("Tinkerforge.AnalogInV3")]
	public class AnalogInV3 : TinkerforgeSensor<AnalogInV3SensorData, global::Tinkerforge.BrickletAnalogInV3>
	{
		[RPC]
		public event VoltageChangedEventHandler VoltageChanged;
		public AnalogInV3(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			bricklet.VoltageCallback += this.Bricklet_VoltageCallback;
			// Arguments: 100 ms period, report only when the value changed, and option 'x' with
			// zero bounds so no threshold filters readings.
			bricklet.SetVoltageCallbackConfiguration(100, true, 'x', 0, 0);
		}

		protected override void OnStop()
		{
			// A period of 0 turns the callback off. The remaining arguments mirror OnStart.
			bricklet.SetVoltageCallbackConfiguration(0, true, 'x', 0, 0);
			bricklet.VoltageCallback -= this.Bricklet_VoltageCallback;
			base.OnStop();
		}

		[RPC]
		public int Voltage => bricklet.GetVoltage();

		private void Bricklet_VoltageCallback(global::Tinkerforge.BrickletAnalogInV3 sender, int voltage)
		{
			VoltageChanged?.Invoke(voltage);
			FireDataGenerated(new AnalogInV3SensorData() { Voltage = voltage });
		}
	}
}
