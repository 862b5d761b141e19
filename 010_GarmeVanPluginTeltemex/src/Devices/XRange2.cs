using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using Attr = JsonRPC.RPCAttribute;

namespace GarmeVan.Plugin.Teltemex.Devices
{
    public class XRange2SensorData
    {
        /// <summary>
        /// If tag was picked up or placed back
        /// </summary>
        public bool IsPickup;

        /// <summary>
        /// UID of sensed tag
        /// </summary>        
        public string Uid;

        /// <summary>
        /// Numeric tag number of sensed tag
        /// </summary>
        public ushort? Tag;

        /// <summary>
        /// List parameter number 1
        /// </summary>
        public string Label1Text;

        /// <summary>
        /// List parameter number 2
        /// </summary>
        public string Label2Text;

        /// <summary>
        /// List parameter number 3
        /// </summary>
        public string Label3Text;

        internal static XRange2SensorData From(XRange2DeviceCommands.TriggerData data, bool isPickup) => new XRange2SensorData
        {
            Uid = data.Uid,
            Tag = data.Tag,
            Label1Text = data.Label1Text,
            Label2Text = data.Label2Text,
            Label3Text = data.Label3Text,
            IsPickup = isPickup,
        };
    }

    public class XRange2Configuration : TeltemexSensorConfiguration
    {
        #region Configuration flags

        /// <summary>
        /// Sets how the status LED should function.
        /// </summary>
        public byte? StatusLedBehaviour { get;set; }

        /// <summary>
        /// Increases power level.
        /// </summary>
        public byte? AntennaGainLevel { get; set; }

        /// <summary>
        /// Reloads tag data every given seconds (if enabled)
        /// </summary>
        public byte? AutoReloadTagDataInterval { get; set; }

        /// <summary>
        /// Indication level on interference
        /// </summary>
        public byte? InterferenceIndication { get; set; }

        /// <summary>
        /// Password to lock/unlock modifying configuration.
        /// Data can still be read.
        /// Use empty string to not change this setting.
        /// Same applies when reading settings this will always be an empty string.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Power level for sensing ghost pickups
        /// </summary>
        public byte? PowerLevelForGhostPickups { get; set; }

        /// <summary>
        /// How a sensor communicates with the host device
        /// </summary>
        public XRange2.TriggerMode TriggerMode { get; set; } = XRange2.TriggerMode.TriggerOnTagDetectedRemoved;

        /// <summary>
        /// Format of the data if default trigger mode is active
        /// </summary>
        public XRange2.TriggerOutputFormat TriggerOutputFormat { get; set; } = XRange2.TriggerOutputFormat.UidTagNumberLabel1;

        /// <summary>
        /// Data to command when a tag is detected
        /// </summary>
        public XRange2.CustomTriggerOutputFormat[] CustomTriggerDetectedOutputFormat { get; set; }

        /// <summary>
        /// Data to command when a tag is removed
        /// </summary>
        public XRange2.CustomTriggerOutputFormat[] CustomTriggerRemovedOutputFormat { get; set; }

        /// <summary>
        /// Output to host when positive read/write has been done.
        /// </summary>
        public byte? SuccessErrorOutput { get; set; }

        #endregion
    }
}
