/*
 * Drives a pickup sensor that is identified by its product code. On initialization it registers
 * four listeners. Each listener raises its matching event and returns a sensor-data record with a
 * fixed pickup and alarm combination. After that, it sends each configuration value that is set.
 * The listeners are registered before any configuration command is issued. The RPC setters each
 * pass one byte to a single command and can also be called after initialization.
 */
using JsonRPC;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Plugin.Teltemex.Devices {
    public class XSnapperSensorData {
        public bool IsAlarm;
        public bool IsPickup;
    }

    public class XSnapperConfiguration : TeltemexSensorConfiguration
    {
        public byte? StatusLedBehaviour { get; set; }
        public byte? LedBrightness { get; set; }
        public byte? LedBlinkPatternForPickup { get; set; }
        public byte? FunctionalityControl { get; set; }
    }

    /// <summary>
    /// A product code such as XSWX01 or XLCBX07 fits this pattern: X, then S or L, an optional F or
    /// C, then W or B, then X and two digits.
    /// </summary>
    [TeltemexDevice("XSnapper")]
    [TeltemexProductCode(@"X[SL][FC]?[WB]X[0-9]{2}")]
    public class XSnapper : TeltemexSensor<XSnapperConfiguration, XSnapperSensorData>
    {
        public XSnapper(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnInitializeDevice(XSnapperConfiguration config)
        {
            // The value of the incoming message is ignored. Only which of the four commands
            // matched decides the IsPickup and IsAlarm flags that are returned.
            Listen(XSnapperCommands.PickedUp, _ =>
            {
                // The event fires before the data record is returned. It is skipped when nothing
                // has subscribed.
                PickedUp?.Invoke();
                return new XSnapperSensorData() { IsAlarm = false, IsPickup = true };
            });
            Listen(XSnapperCommands.PickedUpAlarm, _ =>
            {
                PickedUpAlarm?.Invoke();
                return new XSnapperSensorData() { IsAlarm = true, IsPickup = true };
            });
            Listen(XSnapperCommands.PlacedBack, _ =>
            {
                PlacedBack?.Invoke();
                return new XSnapperSensorData() { IsAlarm = false, IsPickup = false };
            });
            Listen(XSnapperCommands.PlacedBackAlarm, _ =>
            {
                PlacedBackAlarm?.Invoke();
                return new XSnapperSensorData() { IsAlarm = true, IsPickup = false };
            });

            // A setting left null in the configuration issues no command. The set ones are sent in
            // this fixed order: status LED, brightness, functionality, blink pattern.
            if (config.StatusLedBehaviour != null)
            {
                SetStatusLedBehaviour(config.StatusLedBehaviour.Value);
            }
            if (config.LedBrightness != null)
            {
                SetLedBrightness(config.LedBrightness.Value);
            }
            if (config.FunctionalityControl != null)
            {
                SetFunctionalityControl(config.FunctionalityControl.Value);
            }
            if (config.LedBlinkPatternForPickup != null)
            {
                SetLedBlinkPatternForPickup(config.LedBlinkPatternForPickup.Value);
            }
        }

        [RPC]
        public event TeltemexDataGeneratedEventHandler PickedUp;

        [RPC]
        public event TeltemexDataGeneratedEventHandler PickedUpAlarm;
        
        [RPC]
        public event TeltemexDataGeneratedEventHandler PlacedBack;

        [RPC]
        public event TeltemexDataGeneratedEventHandler PlacedBackAlarm;

        [RPC]
        public void SetStatusLedBehaviour(byte behavior)
        {
            ExecuteAsync(XSnapperCommands.SetStatusLedBehaviour, behavior);
        }

        [RPC]
        public void SetLedBrightness(byte brightness)
        {
            ExecuteAsync(XSnapperCommands.SetLedBrightness, brightness);
        }

        [RPC]
        public void SetFunctionalityControl(byte functionalityControl)
        {
            ExecuteAsync(XSnapperCommands.SetFunctionalityControl, functionalityControl);
        }

        [RPC]
        public void SetLedBlinkPatternForPickup(byte pattern)
        {
            ExecuteAsync(XSnapperCommands.SetLedBlinkPatternForPickup, pattern);
        }
    }
}
