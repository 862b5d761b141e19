/*
 * Plain record holding a dual-button state together with its LED state.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class DualButtonSensorData
    {
        public DualButtonState ButtonState;
        public DualButtonLedState LedState;
    }
}
