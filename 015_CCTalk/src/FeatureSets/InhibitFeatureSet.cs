/*
 * Reads and writes a device's 16-bit inhibit mask; each get or set sends a command, and nothing is
 * cached.
 */
using CCTalk.Commands.CoinAcceptor;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class InhibitFeatureSet : FeatureSetBase
    {
        public InhibitFeatureSet(Device device) : base(device)
        {
        }

        public ushort InhibitStatus
        {
            get => RequestInhibitStatus.Execute(Device);
            set => ModifyInhibitStatus.Execute(value, Device);
        }
    }
}
