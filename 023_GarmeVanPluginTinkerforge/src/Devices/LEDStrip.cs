/*
 * Exposes an LED strip bricklet as a device. Frame duration, chip type and channel mapping are
 * read from or written to the bricklet on every get and set, and the colour arrays pass straight
 * through. While the device is started, the bricklet's frame-rendered callback is relayed as the
 * FrameRendered event.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    [Device("Tinkerforge.LEDStrip")]
    public class LEDStrip : TinkerforgeDevice<BrickletLEDStrip>
    {
        public LEDStrip(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The handler is attached after base.OnStart and removed before base.OnStop, so
            // relaying happens only between the base class's start and stop steps. Without the
            // removal in OnStop, a stopped device would keep raising FrameRendered.
            bricklet.FrameRenderedCallback += Bricklet_FrameRenderedCallback;
        }

        protected override void OnStop()
        {
            bricklet.FrameRenderedCallback -= Bricklet_FrameRenderedCallback;
            base.OnStop();
        }

        #region Properties

        [RPC]
        public int FrameDuration
        {
            // Nothing is cached here: each get is a new bricklet query and each set goes straight
            // to the bricklet.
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
        public void SetRGBValues(int index, byte length, byte[] r, byte[] g, byte[] b)
        {
            // The r, g and b arrays are handed over without size checks, so any mismatch with
            // length is left to the bricklet call.
            bricklet.SetRGBValues(index, length, r, g, b);
        }

        [RPC]
        public void SetRGBWValues(int index, byte length, byte[] r, byte[] g, byte[] b, byte[] w)
        {
            bricklet.SetRGBWValues(index, length, r, g, b, w);
        }
        #endregion

        #region Events
        /// <summary>
        /// This callback is triggered after a frame was rendered.
        /// </summary>
        [RPC]
        public event FrameRenderedEventHandler? FrameRendered;

        private void Bricklet_FrameRenderedCallback(BrickletLEDStrip sender, int length)
        {
            // Drops the sender and forwards only the length; with no subscribers, the
            // null-conditional call does nothing.
            FrameRendered?.Invoke(length);
        }
        #endregion
    }

}
