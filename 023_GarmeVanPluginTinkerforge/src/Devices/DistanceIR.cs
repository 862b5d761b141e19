/*
 * Wraps three distance bricklets, infrared, infrared 2.0 and ultrasonic, as sensors that all emit
 * DistanceIRSensorData. DistanceIR and DistanceUS use the fixed-period callback API at 100 ms,
 * while DistanceIRV2 uses the configurable one with report-on-change and no threshold. Each
 * distance callback raises DistanceChanged and emits one record. DistanceIR also forwards
 * analog-value callbacks as an RPC event but produces no record for them. Each OnStop detaches its
 * handlers before setting periods to 0.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Single-field record used by both infrared devices and also by the ultrasonic one.
    /// </summary>
    public class DistanceIRSensorData
    {
        public int Distance;
    }

	[Device("Tinkerforge.DistanceIR")]
	public class DistanceIR : TinkerforgeSensor<DistanceIRSensorData, global::Tinkerforge.BrickletDistanceIR>
	{
		[RPC]
		public event DistanceChangedEventHandler DistanceChanged;
		[RPC]
		public event AnalogValueChangedEventHandler AnalogValueChanged;

		public DistanceIR(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			bricklet.DistanceCallback += this.Bricklet_DistanceCallback;
			bricklet.AnalogValueCallback += this.Bricklet_AnalogValueCallback;
			// Both periods are 100 ms, but only the distance callback leads to a sensor record.
			bricklet.SetDistanceCallbackPeriod(100);
			bricklet.SetAnalogValueCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.DistanceCallback -= this.Bricklet_DistanceCallback;
			bricklet.AnalogValueCallback -= this.Bricklet_AnalogValueCallback;
			bricklet.SetDistanceCallbackPeriod(0);
			bricklet.SetAnalogValueCallbackPeriod(0);
			base.OnStop();
		}

		[RPC]
		public int Distance => bricklet.GetDistance();

		[RPC]
		public int AnalogValue => bricklet.GetAnalogValue();

		private void Bricklet_DistanceCallback(global::Tinkerforge.BrickletDistanceIR sender, int distance)
		{
			DistanceChanged?.Invoke(distance);
			FireDataGenerated(new DistanceIRSensorData() { Distance = distance });
		}

		/// <summary>
		/// Only the RPC event fires; analog values never reach FireDataGenerated.
		/// </summary>
		private void Bricklet_AnalogValueCallback(global::Tinkerforge.BrickletDistanceIR sender, int analogValue)
		{
			AnalogValueChanged?.Invoke(analogValue);
		}
	}

	[Device("Tinkerforge.DistanceIRV2")]
	public class DistanceIRV2 : TinkerforgeSensor<DistanceIRSensorData, global::Tinkerforge.BrickletDistanceIRV2>
	{
		[RPC]
		public event DistanceChangedEventHandler DistanceChanged;

		public DistanceIRV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			bricklet.DistanceCallback += this.Bricklet_DistanceCallback;
			// Arguments: 100 ms period, report only on change, and option 'x' with zero bounds so
			// no threshold applies.
			bricklet.SetDistanceCallbackConfiguration(100, true, 'x', 0, 0);
		}

		protected override void OnStop()
		{
			bricklet.DistanceCallback -= this.Bricklet_DistanceCallback;
			// A period of 0 turns the distance callback off.
			bricklet.SetDistanceCallbackConfiguration(0, true, 'x', 0, 0);

			base.OnStop();
		}

		[RPC]
		public int Distance => bricklet.GetDistance();

		private void Bricklet_DistanceCallback(global::Tinkerforge.BrickletDistanceIRV2 sender, int distance)
		{
			DistanceChanged?.Invoke(distance);
			FireDataGenerated(new DistanceIRSensorData() { Distance = distance });
		}
	}

	/// <summary>
	/// Ultrasonic variant. Its records use the infrared record type.
	/// </summary>
	[Device("Tinkerforge.DistanceUS")]
	public class DistanceUS : TinkerforgeSensor<DistanceIRSensorData, global::Tinkerforge.BrickletDistanceUS>
	{
		[RPC]
		public event DistanceChangedEventHandler DistanceChanged;

		public DistanceUS(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();

			bricklet.DistanceCallback += this.Bricklet_DistanceCallback;
			bricklet.SetDistanceCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.DistanceCallback -= this.Bricklet_DistanceCallback;
			bricklet.SetDistanceCallbackPeriod(0);
			base.OnStop();
		}

		/// <summary>
		/// Reads through GetDistanceValue rather than GetDistance, unlike the two infrared devices.
		/// </summary>
		[RPC]
		public int Distance => bricklet.GetDistanceValue();

		private void Bricklet_DistanceCallback(global::Tinkerforge.BrickletDistanceUS sender, int distance)
		{
			DistanceChanged?.Invoke(distance);
			// Emits the raw callback value, exactly as the infrared devices do.
			FireDataGenerated(new DistanceIRSensorData() { Distance = distance });
		}
	}
}
