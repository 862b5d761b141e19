/*
 * Exposes the second-generation LED strip bricklet in the same way as LEDStrip. Properties read
 * from and write to the bricklet on each access, and LED data goes through SetLEDValues as one
 * flat byte array. The frame-started callback is relayed as FrameStarted between start and stop.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    [Device("Tinkerforge.LEDStripV2")]
    public class LEDStripV2 : TinkerforgeDevice<BrickletLEDStripV2>
    {
        public LEDStripV2(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {

        }

        protected override void OnStart()
        {
            base.OnStart();
            // The subscription is added after base.OnStart and removed before base.OnStop in
            // OnStop. Keeping this pairing stops FrameStarted from firing once the device is
            // stopped.
            bricklet.FrameStartedCallback += Bricklet_FrameStartedCallback;
        }

        protected override void OnStop()
        {
            bricklet.FrameStartedCallback -= Bricklet_FrameStartedCallback;
            base.OnStop();
        }

        #region Properties

        [RPC]
        public int FrameDuration
        {
            get => bricklet.GetFrameDuration();
            set => bricklet.SetFrameDuration(value);
        }

        [RPC]
        public int ChipType
        {
            get => bricklet.GetChipType();
            set => bricklet.SetChipType(value);
        }

        [RPC]
        public byte ChannelMapping
        {
            get => bricklet.GetChannelMapping();
            set => bricklet.SetChannelMapping(value);
        }

        [RPC]
        public void SetLEDValues(int index, byte[] value)
        {
            // The whole value array is passed unchanged, with no check of its length against the
            // strip size.
            bricklet.SetLEDValues(index, value);
        }

        #endregion

        #region Events

        [RPC]
        public event FrameStartedEventHandler2? FrameStarted;

        private void Bricklet_FrameStartedCallback(BrickletLEDStripV2 sender, int length)
        {
            // Only the length reaches subscribers, and the sender is dropped; with no subscribers
            // the call is skipped.
            FrameStarted?.Invoke(length);
        }
        #endregion
    }



}
