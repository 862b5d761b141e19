/*
 * Drives a touch sensor with up to four buttons. Initialization first sends any configured timing
 * and sensitivity values. It then registers one listener that turns a reported state byte into
 * four button flags, raises ButtonStatesChanged with them and returns them. Button LEDs are set
 * through one byte that holds a 2-bit state per button. SetButtonLedStates builds that byte, and
 * SetButtonLedState sends it with Execute instead of ExecuteAsync.
 */
using JsonRPC;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Plugin.Teltemex.Devices {
    public class XTouchSensorData {
        public bool Button0Pressed;
        public bool Button1Pressed;
        public bool Button2Pressed;
        public bool Button3Pressed;
    }

    public class XTouchConfiguration : TeltemexSensorConfiguration
    {
        public byte? TimeValueForValidTouch { get; set; }
        public byte? TouchSensitivityLowerThreshold { get; set; }
        public byte? TouchSensitivityUpperThreshold { get; set; }
    }

    /// <summary>
    /// Any product code that starts with XT1, XT4 or XTB4 and has at least one more character maps
    /// to this class.
    /// </summary>
    [TeltemexDevice("XTouch")]
    [TeltemexProductCode("XT1.+")]
    [TeltemexProductCode("XT4.+")]
    [TeltemexProductCode("XTB4.+")]
    public class XTouch : TeltemexSensor<XTouchConfiguration, XTouchSensorData>
    {
        public XTouch(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnInitializeDevice(XTouchConfiguration config)
        {
            if (config.TimeValueForValidTouch != null)
            {
                SetTimeValueForValidTouch(config.TimeValueForValidTouch.Value);
            }
            if (config.TouchSensitivityLowerThreshold != null)
            {
                SetTouchSensitivityLowerThreshold(config.TouchSensitivityLowerThreshold.Value);
            }
            if (config.TouchSensitivityUpperThreshold != null)
            {
                SetTouchSensitivityUpperThreshold(config.TouchSensitivityUpperThreshold.Value);
            }

            Listen(XTouchCommands.TouchDetected, buttonStates =>
            {
                // The lowest bit of the reported byte is dropped, and the next four bits become
                // buttons 0 to 3; the top three bits are ignored. For example, a value of 10
                // (binary 1010) shifts to 5 (binary 101), which marks buttons 0 and 2 as pressed.
                var ones = (byte)(buttonStates >> 1);
                var result = new XTouchSensorData()
                {
                    Button0Pressed = (ones & 1) != 0,
                    Button1Pressed = (ones & 2) != 0,
                    Button2Pressed = (ones & 4) != 0,
                    Button3Pressed = (ones & 8) != 0
                };
                ButtonStatesChanged?.Invoke(result);
                return result;
            });
        }
        
        [RPC]
        public void SetTimeValueForValidTouch(byte time)
        {
            ExecuteAsync(XTouchCommands.SetTimeValueForValidTouch, time);
        }

        [RPC]
        public void SetTouchSensitivityLowerThreshold(byte threshold)
        {
            ExecuteAsync(XTouchCommands.SetTouchSensitivityLowerThreshold, threshold);
        }
        
        [RPC]
        public void SetTouchSensitivityUpperThreshold(byte threshold)
        {
            ExecuteAsync(XTouchCommands.SetTouchSensitivityUpperThreshold, threshold);
        }

        [RPC]
        public void SetButtonLedState(byte state)
        {
            Execute(XTouchCommands.SetButtonLedState, state);
        }

        [RPC]
        public void SetButtonLedStates(byte buttonLedState0, byte buttonLedState1 = 0, byte buttonLedState2 = 0, byte buttonLedState3 = 0)
        {
            // Each state keeps only its low two bits and gets its own bit pair, with button 0
            // lowest. For example, states 1, 2, 0, 3 pack to 1 + 8 + 0 + 192 = 201, and a state of
            // 5 is cut to 1. Buttons that are left out default to 0.
            int states = ((buttonLedState0 & 0b00000011) | 
                          ((buttonLedState1 & 0b00000011) << 2) | 
                          ((buttonLedState2 & 0b00000011) << 4) | 
                          ((buttonLedState3 & 0b00000011) << 6));
            SetButtonLedState((byte) states);
        }
        
        [RPC]
        public event TeltemexDataGeneratedEventHandler<XTouchSensorData> ButtonStatesChanged;
    }
}
