/*
 * Sends four PIN bytes to a payout device and returns true only when the device acknowledges them.
 */
using CCTalk.Commands.Payout;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class PinCapableFeatureSet : FeatureSetBase
    {
        public PinCapableFeatureSet(Device device) : base(device)
        {
        }

        public bool EnterPin(byte pin1, byte pin2, byte pin3, byte pin4)
        {
            return CCTalk.Commands.Payout.EnterPin.Execute(pin1, pin2, pin3, pin4, Device);
        }
    }
}
