/*
 * Exposes the master inhibit flag as a read-write RPC property and re-raises the library's status
 * change event with the CCTalkDevice as sender.
 */
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class MasterInhibitFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.MasterInhibitFeatureSet>
    {
        public MasterInhibitFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.MasterInhibitFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.MasterInhibit, featureSet)
        {
            featureSet.StatusChanged += FeatureSet_StatusChanged;
        }

        #region RPC Properties
        /// <summary>
        /// Reads and writes go straight to the library; whether a write raises StatusChanged
        /// depends on the library.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public bool MasterInhibitStatus
        {
            get
            {
                return featureSet.MasterInhibitStatus;
            }
            set
            {
                featureSet.MasterInhibitStatus = value;
            }
        }
        #endregion

        /// <summary>
        /// Passes the new flag on unchanged, replaces the library sender with the owning device,
        /// and does nothing without subscribers.
        /// </summary>
        private void FeatureSet_StatusChanged(global::CCTalk.FeatureSets.MasterInhibitFeatureSet featureSet, bool masterInhibitStatus)
        {
            StatusChanged?.Invoke(device, masterInhibitStatus);
        }

        #region RPC Events
        [RPC(CacheType = CacheType.Never)]
        public event MasterInhibitStatusChangedEventHandler StatusChanged;
        #endregion
    }
}
