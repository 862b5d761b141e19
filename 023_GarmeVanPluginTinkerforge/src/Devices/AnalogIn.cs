/*
 * Makes a Tinkerforge Analog In bricklet a registered device. OnStart subscribes to the bricklet's
 * AnalogValue callback and asks for it every 100 ms. Each reading is raised as the
 * AnalogValueChanged RPC event and also emitted as an AnalogInSensorData record through
 * FireDataGenerated. OnStop undoes both steps, and the RPC properties query the bricklet directly
 * on every access.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
	[Device("Tinkerforge.AnalogIn")]
	public class AnalogIn : TinkerforgeSensor<AnalogInSensorData, global::Tinkerforge.BrickletAnalogIn>
	{
		[RPC]
		public event AnalogValueChangedEventHandler AnalogValueChanged;
		public AnalogIn(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			// The handler is attached before the period is set, so the first periodic callback
			// already has a receiver.
			bricklet.AnalogValue += this.Bricklet_AnalogValue;
			bricklet.SetAnalogValueCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			// A period of 0 stops the callbacks; the handler is removed only after that.
			bricklet.SetAnalogValueCallbackPeriod(0);
			bricklet.AnalogValue -= this.Bricklet_AnalogValue;
			base.OnStop();
		}

		[RPC]
		public int AnalogValue => bricklet.GetAnalogValue();

		[RPC]
		public byte AnalogRange
		{
			get
			{
				return bricklet.GetRange();
			}
			set
			{
				bricklet.SetRange(value);
			}
		}
		/// <summary>
		/// Runs once per bricklet callback. The RPC event is raised before the sensor record is
		/// emitted.
		/// </summary>
		private void Bricklet_AnalogValue(global::Tinkerforge.BrickletAnalogIn sender, int value)
		{
			AnalogValueChanged?.Invoke(value);
			FireDataGenerated(new AnalogInSensorData() { AnalogValue = value });
		}
	}
}
