/*
 * Forwards an RGB LED matrix bricklet. FrameDuration and the SetRed, SetGreen and SetBlue calls
 * pass straight through, and the frame-started callback is relayed as the FrameStarted event. It
 * derives from TinkerforgeDevice rather than TinkerforgeSensor and fires no data records.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    [Device("Tinkerforge.RGBLEDMatrix")]
    public class RGBLEDMatrix : TinkerforgeDevice<BrickletRGBLEDMatrix>
    {
        public RGBLEDMatrix(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.FrameStartedCallback += Bricklet_FrameStartedCallback;
        }

        protected override void OnStop()
        {
            bricklet.FrameStartedCallback -= Bricklet_FrameStartedCallback;
            base.OnStop();
        }

        [RPC]
        public int FrameDuration
        {
            get => bricklet.GetFrameDuration();
            set => bricklet.SetFrameDuration(value);
        }

        [RPC]
        public void SetRed(byte[] values) => bricklet.SetRed(values);

        [RPC]
        public void SetGreen(byte[] values) => bricklet.SetGreen(values);

        [RPC]
        public void SetBlue(byte[] values) => bricklet.SetBlue(values);

        [RPC]
        public event FrameStartedEventHandler FrameStarted;

        private void Bricklet_FrameStartedCallback(BrickletRGBLEDMatrix sender, long frameNumber)
        {
            // Only the frame number is relayed; the sender argument is dropped.
            FrameStarted?.Invoke(frameNumber);
        }
    }
}
