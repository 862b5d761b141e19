/*
 * Drives a tag sensor with no configurable settings, so initialization only registers listeners
 * for the pick-up and place-back commands. Each listener raises its matching event with the tag
 * byte and returns sensor data whose IsPickup flag records which command arrived.
 */
using JsonRPC;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using Attr = JsonRPC.RPCAttribute;

namespace GarmeVan.Plugin.Teltemex.Devices
{
    public class XRangeSensorData
    {
        /// <summary>
        /// If tag was picked up or placed back
        /// </summary>
        public bool IsPickup;
        /// <summary>
        /// Detected tag
        /// </summary>
        public byte Tag;
    }

    public class XRangeConfiguration : TeltemexSensorConfiguration
    {
    }


    [TeltemexDevice(nameof(XRange))]
    [TeltemexProductCode("XRDR1")]
    public class XRange : TeltemexSensor<XRangeConfiguration, XRangeSensorData>
    {
        public XRange(Modules.Contracts.Devices.DeviceRegistrationData deviceRegistrationData, DryIoc.IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnInitializeDevice(XRangeConfiguration config)
        {
            Listen<byte>(XRangeCommands.PickUp, (byte tag) =>
            {
                PickUp?.Invoke(tag);
                // Both commands carry only the tag, so IsPickup is the only field telling them
                // apart. Tag 5 picked up gives Tag 5 and IsPickup true; placing it back gives Tag
                // 5 and IsPickup false.
                return new XRangeSensorData
                {
                    Tag = tag,
                    IsPickup = true,
                };
            });

            Listen<byte>(XRangeCommands.PlaceBack, (byte tag) =>
            {
                PlaceBack?.Invoke(tag);
                return new XRangeSensorData
                {
                    Tag = tag,
                    IsPickup = false,
                };
            });
        }

        #region Events (with async RPC support)            
        /// <summary>
        /// Raised before the sensor data is built, and the ?. call skips it when nothing is
        /// subscribed.
        /// </summary>
        [Attr]
        public event TeltemexDataGeneratedEventHandler<byte> PickUp;

        [Attr]
        public event TeltemexDataGeneratedEventHandler<byte> PlaceBack;
        #endregion
    }
}
