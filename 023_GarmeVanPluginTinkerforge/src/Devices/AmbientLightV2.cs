using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DryIoc;
using IContainer = DryIoc.IContainer;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;
using AmbientLightBricklet = Tinkerforge.BrickletAmbientLightV2;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    [Device("Tinkerforge.AmbientLightV2")]
    public class AmbientLightV2 : TinkerforgeSensor<AmbientLightSensorData, AmbientLightBricklet>
    {
        public AmbientLightV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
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
        public event Illuminance2ChangedEventHandler IlluminanceChanged;

        /// <summary>
		/// Gets the illuminance of the ambient light sensor. The value has a range of 0 to 900000 
		/// and is given in Lux/100, i.e. a value of 347 means that an illuminance of 3.47 Lux is measured.
        ///<para>If you want to get the value periodically, it is recommended to use the 
        /// Illuminance callback. You can set the callback 
        /// configuration with the SetIlluminanceCallbackPeriod functions.</para>
		/// </summary>
		[RPC]
        public long Illuminance => bricklet.GetIlluminance();

        /// <summary>
        /// Raises the <see cref="IlluminanceChanged"/> event.
        /// </summary>
        private void Bricklet_Illuminance(AmbientLightBricklet sender, long illuminance)
        {
            this.IlluminanceChanged?.Invoke(illuminance);
            this.FireDataGenerated(new AmbientLightSensorData { Illuminance = illuminance });
        }
    }
}
