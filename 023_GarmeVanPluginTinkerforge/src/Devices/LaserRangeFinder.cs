using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;


namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Container for LaserRangeFinderSensor Data.
    /// </summary>
    public class LaserRangeFinderSensorData
    {
        public int Distance;
        public short Velocity;

        public LaserRangeFinderSensorData()
        {
        }
    }

    /// <summary>
    /// Container for the configuration of the bricklet.
    /// </summary>
    public class LaserRangeFinderConfiguration
    {
        /// <summary>
        /// Sets the acquisition count.
        /// Sensor makes an average of measurements.
        /// </summary>
        public byte AcquisitionCount;

        /// <summary>
        /// Enables quick termination.
        /// </summary>
        public bool EnableQuickTermination;

        /// <summary>
        /// Sets the measurement frequency.
        /// </summary>
        public int MeasurementFrequency;

        /// <summary>
        /// Defines an threshold to get new values.
        /// </summary>
        public byte ThresholdValue;

        public LaserRangeFinderConfiguration(byte acquisitionCount, bool enableQuickTermination, byte thresholdValue, int measurementFrequency)
        {
            this.AcquisitionCount = acquisitionCount;
            this.EnableQuickTermination = enableQuickTermination;
            this.ThresholdValue = thresholdValue;
            this.MeasurementFrequency = measurementFrequency;
        }
    }

    /// <summary>
    /// Represents a Tinkerforge laser range finder bricklet.
    /// </summary>
    [Device("Tinkerforge.LaserRangeFinder")]
    public class LaserRangeFinder : TinkerforgeSensor<LaserRangeFinderSensorData, BrickletLaserRangeFinder>
    {

        public LaserRangeFinder(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        [RPC]
        public LaserRangeFinderConfiguration Configuration
        {
            get
            {
                byte acquisitionCount, thresholdValue;
                bool enableQuickTermination;
                int measurementFrequency;
                bricklet.GetConfiguration(out acquisitionCount, out enableQuickTermination, out thresholdValue, out measurementFrequency);
                return new LaserRangeFinderConfiguration(acquisitionCount, enableQuickTermination, thresholdValue,
                measurementFrequency);
            }
            set
            {
                bricklet.SetConfiguration(value.AcquisitionCount, value.EnableQuickTermination, value.ThresholdValue, value.MeasurementFrequency);
            }
        }

        /// <summary>
        /// Gets or sets the bricklets mode.
        /// </summary>
        [RPC]
        public byte Mode
        {
            get
            {
                return bricklet.GetMode();
            }
            set
            {
                bricklet.SetMode(value);
            }
        }

        /// <summary>
        /// Gets the distance.
        /// </summary>
        [RPC]
        public int Distance
        {
            get
            {
                return bricklet.GetDistance();
            }
        }

        /// <summary>
        /// Gets the velocity.
        /// </summary>
        [RPC]
        public short Velocity
        {
            get
            {
                return bricklet.GetVelocity();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.DistanceCallback += Bricklet_DistanceCallback;
            bricklet.VelocityCallback += Bricklet_VelocityCallback;
            bricklet.SetDistanceCallbackPeriod(100);
            bricklet.SetVelocityCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.DistanceCallback -= Bricklet_DistanceCallback;
            bricklet.VelocityCallback -= Bricklet_VelocityCallback;
            bricklet.SetDistanceCallbackPeriod(0);
            bricklet.SetVelocityCallbackPeriod(0);
            base.OnStop();
        }

        #region Event handlers

        /// <summary>
        /// Fires when the distance changed.
        /// </summary>
        [RPC]
        public event DistanceChangedEventHandler DistanceChanged;

        /// <summary>
        /// Fires when the velocity changed.
        /// </summary>
        [RPC]
        public event VelocityChangedEventHandler VelocityChanged;

        /// <summary>
        /// Handles the event when the distance changed.
        /// </summary>
        private void Bricklet_DistanceCallback(BrickletLaserRangeFinder sender, int distance)
        {
            DistanceChanged?.Invoke(distance);
            // Fire device changed event
            FireDataGenerated(new LaserRangeFinderSensorData { Distance = distance, Velocity = Velocity });
        }

        /// <summary>
        /// Handles the event when the velocity changed.
        /// </summary>
        private void Bricklet_VelocityCallback(BrickletLaserRangeFinder sender, short velocity)
        {
            VelocityChanged?.Invoke(velocity);
            // Fire device changed event
            FireDataGenerated(new LaserRangeFinderSensorData { Distance = Distance, Velocity = velocity });
        }
        #endregion
    }
}
