using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DryIoc;
using IContainer = DryIoc.IContainer;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;
using AmbientLightBricklet = Tinkerforge.BrickletAmbientLight;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class AmbientLightSensorData
    {
        public long Illuminance;
    }

    [Device("Tinkerforge.AmbientLight")]
    public class AmbientLight : TinkerforgeSensor<AmbientLightSensorData, AmbientLightBricklet>
    {
        public AmbientLight(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.Illuminance += this.Bricklet_Illuminance;
            bricklet.SetIlluminanceCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.SetIlluminanceCallbackPeriod(0);
            bricklet.Illuminance -= this.Bricklet_Illuminance;
            base.OnStop();
        }

        [RPC]
        public event IlluminanceChangedEventHandler IlluminanceChanged;

        /// <summary>
		/// Gets the illuminance of the ambient light sensor.
        ///<para>If you want to get the value periodically, it is recommended to use the 
        /// Illuminance callback. You can set the callback 
        /// configuration with the SetIlluminanceCallbackPeriod functions.</para>
		/// </summary>
		[RPC]
        public int Illuminance => bricklet.GetIlluminance();

        /// <summary>
        /// Raises the <see cref="IlluminanceChanged"/> event.
        /// </summary>
        private void Bricklet_Illuminance(AmbientLightBricklet sender, int illuminance)
        {
            this.IlluminanceChanged?.Invoke(illuminance);
            this.FireDataGenerated(new AmbientLightSensorData { Illuminance = illuminance });
        }
    }
}
