/*
 * Streams CO2 concentration from a CO2 bricklet. A 100 ms callback raises CO2ConcentrationChanged
 * and emits a CO2SensorData holding that single value. The current concentration can also be read
 * directly over RPC.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class CO2SensorData
    {
        /// <summary>
        /// Filled only from the callback argument, never from a separate read.
        /// </summary>
        public int CO2Concentration;
    }

	[Device("Tinkerforge.CO2")]
	public class CO2 : TinkerforgeSensor<CO2SensorData, global::Tinkerforge.BrickletCO2>
	{
		[RPC]
		public event CO2ConcentrationChangedEventHandler CO2ConcentrationChanged;

		public CO2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
		{
		}

		protected override void OnStart()
		{
			base.OnStart();
			bricklet.CO2Concentration += this.Bricklet_CO2Concentration;
			bricklet.SetCO2ConcentrationCallbackPeriod(100);
		}
		protected override void OnStop()
		{
			// The callback period is cleared before the handler is removed.
			bricklet.SetCO2ConcentrationCallbackPeriod(0);
			bricklet.CO2Concentration -= this.Bricklet_CO2Concentration;
			base.OnStop();
		}

		[RPC]
		public int CO2Concentration => bricklet.GetCO2Concentration();

		private void Bricklet_CO2Concentration(global::Tinkerforge.BrickletCO2 sender, int co2Concentration)
		{
			CO2ConcentrationChanged?.Invoke(co2Concentration);
			FireDataGenerated(new CO2SensorData() { CO2Concentration = co2Concentration });
		}
	}
}
