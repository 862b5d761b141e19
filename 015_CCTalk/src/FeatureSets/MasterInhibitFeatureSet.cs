/*
 * Reads and writes a device's master inhibit flag with device commands. Setting it also raises
 * StatusChanged with the new value, whatever the command returned. FireStatusChanged is public, so
 * other feature sets can raise the event without a write.
 */
using CCTalk.Commands.CoinAcceptor;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class MasterInhibitFeatureSet : FeatureSetBase
    {
        public MasterInhibitFeatureSet(Device device) : base(device)
        {
        }

        public bool MasterInhibitStatus
        {
            get => RequestMasterInhibitStatus.Execute(Device);
            set
            {
                ModifyMasterInhibitStatus.Execute(value, Device);
                FireStatusChanged(value);
            }
        }

        public event MasterInhibitStatusChangedEventHandler StatusChanged;

        public void FireStatusChanged(bool status)
        {
            StatusChanged?.Invoke(this, status);
        }
    }
}
