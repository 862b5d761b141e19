/*
 * Drives a sensor that reports a byte count. At initialization it pushes each configured optional
 * setting to the device, then registers a listener for the motion-detected command. Each incoming
 * count raises MotionDetected when it is above zero or NoMotionDetected when it is zero, and is
 * returned as sensor data either way. The three setters are also exposed over RPC, so they can be
 * called after initialization to change the device.
 */
using JsonRPC;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using Attr = JsonRPC.RPCAttribute;

namespace GarmeVan.Plugin.Teltemex.Devices
{
    public class XEye300SensorData
    {
        /// <summary>
        /// Amount of people caught in laser light detection area
        /// </summary>
        public byte Amount;
    }

    public class XEye300Configuration : TeltemexSensorConfiguration
    {
        public byte? StatusLedBehaviour { get; set; }
        public byte? MeasurementDuration { get; set; }
        public byte? SizeDetectionArea { get; set; }
    }

    [TeltemexDevice(nameof(XEye300))]
    [TeltemexProductCode("XY3.+")]
    public class XEye300 : TeltemexSensor<XEye300Configuration, XEye300SensorData>
    {
        public XEye300(Modules.Contracts.Devices.DeviceRegistrationData deviceRegistrationData, DryIoc.IContainer container) : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// A null setting leaves the device's value untouched. Non-null settings are sent in the
        /// order LED, duration, area, all before the listener is registered.
        /// </summary>
        protected override void OnInitializeDevice(XEye300Configuration config)
        {
            if (config.StatusLedBehaviour != null)
            {
                SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
            }

            if (config.MeasurementDuration != null)
            {
                SetMeasurementDuration(config.MeasurementDuration.Value);
            }

            if (config.SizeDetectionArea != null)
            {
                SetSizeDetectionArea(config.SizeDetectionArea.Value);
            }

            Listen<byte>(XEye300Commands.MotionDetected, (byte motionAmount) =>
            {
                // For example, a count of 3 raises MotionDetected(3) and a count of 0 raises
                // NoMotionDetected. Both still return data whose Amount equals the count, and with
                // no subscribers the ?. call does nothing.
                if (motionAmount > 0)
                {
                    MotionDetected?.Invoke(motionAmount);
                }
                else
                {
                    NoMotionDetected?.Invoke();
                }
                return new XEye300SensorData
                {
                    Amount = motionAmount
                };
            });
        }

        #region Events
        [Attr]
        public event TeltemexDataGeneratedEventHandler NoMotionDetected;

        [Attr]
        public event TeltemexDataGeneratedEventHandler<byte> MotionDetected;
        #endregion

        #region JsonRPC Methods 
        [Attr]
        public void SetStatusLedBehaviour(byte behavior) => ExecuteAsync(XEye300Commands.SetStatusLedBehaviour, behavior);

        [Attr]
        public void SetMeasurementDuration(byte duration) => Execute(XEye300Commands.SetMeasurementDuration, duration);

        [Attr]
        public void SetSizeDetectionArea(byte size) => ExecuteAsync(XEye300Commands.SetSizeDetectionArea, size);
        #endregion
    }
}
