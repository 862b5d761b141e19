/*
 * Exposes a bill validator over RPC. It passes note table reads and writes and country
 * scaling-factor queries to the library object, and re-raises the library's money event with the
 * CCTalkDevice as sender.
 */
using CCTalk;
using CCTalk.Devices;
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class BillValidatorFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.BillValidatorFeatureSet>
    {
        public BillValidatorFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.BillValidatorFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.BillValidator, featureSet)
        {
            // The subscription is made when CreateFeatureSet builds the wrapper, before
            // OnFeatureSetsReady and OnDeviceReady run.
            featureSet.MoneyEvent += FeatureSet_MoneyEvent;
        }

        #region RPC Events
        [RPC(CacheType = CacheType.Never)]
        public event BillValidatorEventHandler MoneyEvent;
        #endregion
        /// <summary>
        /// Replaces the library sender with the CCTalkDevice so RPC listeners see the plugin
        /// device; the null-conditional call does nothing when no one has subscribed.
        /// </summary>
        private void FeatureSet_MoneyEvent(global::CCTalk.FeatureSets.BillValidatorFeatureSet featureSet, BillValidatorEventCode eventCode, BillValidatorEventType eventType)
        {
            MoneyEvent?.Invoke(device, eventCode, eventType);
        }
        #region RPC Functions
        /// <summary>
        /// The note position is passed to the library unchanged; this wrapper checks nothing
        /// itself.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public NoteInfo GetNoteInfo(byte notePosition)
            => featureSet.GetNoteInfo(notePosition);

        [RPC(CacheType = CacheType.Never)]
        public bool SetNoteInfo(byte notePosition, NoteInfo noteInfo)
            => featureSet.SetNoteInfo(notePosition, noteInfo);

        [RPC(CacheType = CacheType.Never)]
        public NoteInfo[] GetNoteInfos()
            => featureSet.GetNoteInfos();

        [RPC(CacheType = CacheType.Never)]
        public decimal GetCountryScalingFactor(string countryCode)
            => featureSet.GetCountryScalingFactor(countryCode);

        /// <summary>
        /// Unlike SetNoteInfo, this returns nothing, so the caller gets no success flag for a bulk
        /// write.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public void SetNoteInfos(NoteInfo[] notes)
            => featureSet.SetNoteInfos(notes);
        #endregion
    }
}
