using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;


namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class DustSensorData
    {
        public int DustDensity;

        public DustSensorData()
        {
        }
    }

    /// <summary>
    /// Represents a Tinkerforge dust detector bricklet.
    /// </summary>
    [Device("Tinkerforge.DustDetector")]
    public class DustDetector : TinkerforgeSensor<DustSensorData, BrickletDustDetector>
    {

        public DustDetector(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets the dust density.
        /// </summary>
        [RPC]
        public int DustDensity
        {
            get
            {
                return bricklet.GetDustDensity();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.DustDensityCallback += Bricklet_DustDensityCallback;
            bricklet.SetDustDensityCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.DustDensityCallback -= Bricklet_DustDensityCallback;
            bricklet.SetDustDensityCallbackPeriod(0);
            base.OnStop();
        }

        #region Event handlers

        /// <summary>
        /// Fires when the dust density changed.
        /// </summary>
        [RPC]
        public event DustDensityChangedEventHandler DustDensityChanged;

        /// <summary>
        /// Handles the event when the dust density changed.
        /// </summary>
        private void Bricklet_DustDensityCallback(BrickletDustDetector sender, int dustDensity)
        {
            DustDensityChanged?.Invoke(dustDensity);
            // Fire device changed event
            FireDataGenerated(new DustSensorData { DustDensity = dustDensity });
        }
        #endregion
    }
}
