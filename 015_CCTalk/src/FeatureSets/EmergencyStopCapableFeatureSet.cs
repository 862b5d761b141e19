/*
 * Exposes the payout emergency-stop command on a device and returns the coins-remaining byte that
 * the device reports.
 */
using CCTalk.Commands.Payout;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class EmergencyStopCapableFeatureSet : FeatureSetBase
    {
        public EmergencyStopCapableFeatureSet(Device device) : base(device)
        {
        }

        public byte EmergencyStop()
        {
            return CCTalk.Commands.Payout.EmergencyStop.Execute(Device);
        }
    }
}
