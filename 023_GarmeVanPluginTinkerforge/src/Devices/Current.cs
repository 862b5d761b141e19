/*
 * Wraps the Current12 and Current25 bricklets as sensors that share CurrentSensorData. Each
 * subscribes to current and analog-value callbacks at 100 ms and raises the matching RPC event. It
 * then emits a record pairing the reported value with a fresh synchronous read of the other, so
 * each callback yields exactly one record. Current25 also forwards the bricklet's over-current
 * callback as a parameterless RPC event without emitting sensor data. Both classes expose
 * Calibrate, which passes straight through to the bricklet.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class CurrentSensorData
    {
        /// <summary>
        /// Typed short to match the bricklets' current callback and getter.
        /// </summary>
        public short Current;
        public int AnalogValue;
    }

	[Device("Tinkerforge.Current12")]
	public class Current12 : TinkerforgeSensor<CurrentSensorData, global::Tinkerforge.BrickletCurrent12>
	{
		[RPC]
		public event AnalogValueChangedEventHandler AnalogValueChanged;
		[RPC]
		public event CurrentChangedEventHandler CurrentChanged;

		public Current12(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();

			bricklet.AnalogValue += this.Bricklet_AnalogValue;
			bricklet.Current += this.Bricklet_Current;

			// Both periods are set only after both handlers are attached.
			bricklet.SetCurrentCallbackPeriod(100);
			bricklet.SetAnalogValueCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.AnalogValue -= this.Bricklet_AnalogValue;
			bricklet.Current -= this.Bricklet_Current;

			bricklet.SetCurrentCallbackPeriod(0);
			bricklet.SetAnalogValueCallbackPeriod(0);

			base.OnStop();
		}

		[RPC]
		public int AnalogValue => bricklet.GetAnalogValue();

		[RPC]
		public short Current => bricklet.GetCurrent();

		private void Bricklet_Current(global::Tinkerforge.BrickletCurrent12 sender, short current)
		{
			CurrentChanged?.Invoke(current);
			// AnalogValue is read from the bricklet at this moment, not cached from its own
			// callback.
			FireDataGenerated(new CurrentSensorData() { Current = current, AnalogValue = this.AnalogValue });
		}

		private void Bricklet_AnalogValue(global::Tinkerforge.BrickletCurrent12 sender, int analogValue)
		{
			AnalogValueChanged?.Invoke(analogValue);
			// Current is likewise a fresh bricklet read, so the two fields may be sampled at
			// slightly different times.
			FireDataGenerated(new CurrentSensorData() { Current = this.Current, AnalogValue = analogValue });
		}

		/// <summary>
		/// RPC passthrough to the bricklet's calibration. No state in this class changes.
		/// </summary>
		[RPC]
		public void Calibrate()
		{
			bricklet.Calibrate();
		}
	}

	[Device("Tinkerforge.Current25")]
	public class Current25 : TinkerforgeSensor<CurrentSensorData, global::Tinkerforge.BrickletCurrent25>
	{
		[RPC]
		public event AnalogValueChangedEventHandler AnalogValueChanged;
		[RPC]
		public event CurrentChangedEventHandler CurrentChanged;
		[RPC]
		public event Modules.Contracts.Devices.OverCurrentEventHandler OverCurrent;

		public Current25(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();

			bricklet.AnalogValue += this.Bricklet_AnalogValue;
			bricklet.Current += this.Bricklet_Current;
			// No period call follows for this callback; OnStart sets periods only for current and
			// analog value.
			bricklet.OverCurrentCallback += this.Bricklet_OverCurrentCallback;

			bricklet.SetCurrentCallbackPeriod(100);
			bricklet.SetAnalogValueCallbackPeriod(100);
		}

		protected override void OnStop()
		{
			bricklet.AnalogValue -= this.Bricklet_AnalogValue;
			bricklet.Current -= this.Bricklet_Current;
			bricklet.OverCurrentCallback -= this.Bricklet_OverCurrentCallback;

			bricklet.SetCurrentCallbackPeriod(0);
			bricklet.SetAnalogValueCallbackPeriod(0);

			base.OnStop();
		}

		[RPC]
		public int AnalogValue => bricklet.GetAnalogValue();

		[RPC]
		public short Current => bricklet.GetCurrent();

		/// <summary>
		/// Raises OverCurrent only. No CurrentSensorData is emitted for this callback.
		/// </summary>
		private void Bricklet_OverCurrentCallback(global::Tinkerforge.BrickletCurrent25 sender)
		{
			OverCurrent?.Invoke();
		}

		private void Bricklet_Current(global::Tinkerforge.BrickletCurrent25 sender, short current)
		{
			CurrentChanged?.Invoke(current);
			// Same pairing as in Current12: the reported current plus a synchronous analog-value
			// read.
			FireDataGenerated(new CurrentSensorData() { Current = current, AnalogValue = this.AnalogValue });
		}

		private void Bricklet_AnalogValue(global::Tinkerforge.BrickletCurrent25 sender, int analogValue)
		{
			AnalogValueChanged?.Invoke(analogValue);
			FireDataGenerated(new CurrentSensorData() { Current = this.Current, AnalogValue = analogValue });
		}

		[RPC]
		public void Calibrate()
		{
			bricklet.Calibrate();
		}
	}
}
