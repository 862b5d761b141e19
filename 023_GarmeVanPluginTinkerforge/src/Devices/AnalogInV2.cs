/*
 * Same flow as the Analog In device, for the 2.0 bricklet: a 100 ms AnalogValue callback feeds the
 * AnalogValueChanged RPC event and an AnalogInSensorData record. OnStop clears the period and then
 * detaches. The range accessor is absent here, so the analog value is the only RPC property.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
	[Device("Tinkerforge.AnalogInV2")]
	public class AnalogInV2 : TinkerforgeSensor<AnalogInSensorData, global::Tinkerforge.BrickletAnalogInV2>
	{
		[RPC]
		public event AnalogValueChangedEventHandler AnalogValueChanged;
		public AnalogInV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			// The handler is attached first, so callbacks from the new period reach it.
			bricklet.AnalogValue += this.Bricklet_AnalogValue;
			bricklet.SetAnalogValueCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.SetAnalogValueCallbackPeriod(0);
			bricklet.AnalogValue -= this.Bricklet_AnalogValue;
			base.OnStop();
		}

		[RPC]
		public int AnalogValue => bricklet.GetAnalogValue();

		private void Bricklet_AnalogValue(global::Tinkerforge.BrickletAnalogInV2 sender, int value)
		{
			AnalogValueChanged?.Invoke(value);
			FireDataGenerated(new AnalogInSensorData() { AnalogValue = value });
		}
	}
}
