/*
 * Lets RPC clients drive a unit that holds money in escrow. They accept or reject what is held,
 * extend the escrow timeout, and read the held money and its value live from the library. Each of
 * the four library escrow events is re-raised under the same name with the CCTalkDevice as sender.
 */
using CCTalk;
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class EscrowFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.EscrowFeatureSet>
    {
        public EscrowFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.EscrowFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.Escrow, featureSet)
        {
            // Each library event is wired to the handler of the same name, which re-raises the
            // public event below.
            featureSet.Accepted += FeatureSet_Accepted;
            featureSet.Cleared += FeatureSet_Cleared;
            featureSet.Escrowed += FeatureSet_Escrowed;
            featureSet.Rejected += FeatureSet_Rejected;
        }

        #region RPC Events
        [RPC(CacheType = CacheType.Never)]
        public event MoneyEventHandler Accepted;
        [RPC(CacheType = CacheType.Never)]
        public event MoneyEventHandler Cleared;
        [RPC(CacheType = CacheType.Never)]
        public event MoneyEventHandler Escrowed;
        [RPC(CacheType = CacheType.Never)]
        public event MoneyEventHandler Rejected;
        #endregion

        #region RPC Properties
        /// <summary>
        /// Both properties are read from the library on every call and nothing is kept here, so
        /// each read shows the current escrow contents.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public MoneyInfo EscrowedMoney => featureSet.EscrowedMoney;

        [RPC(CacheType = CacheType.Never)]
        public decimal EscrowedValue => featureSet.EscrowedValue;
        #endregion

        #region RPC Functions
        /// <summary>
        /// Accept, Reject and ExtendEscrowTimeout pass the request to the library and return
        /// nothing.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public void Accept()
            => featureSet.Accept();

        [RPC(CacheType = CacheType.Never)]
        public void Reject()
            => featureSet.Reject();

        [RPC(CacheType = CacheType.Never)]
        public void ExtendEscrowTimeout()
            => featureSet.ExtendEscrowTimeout();
        #endregion

        /// <summary>
        /// All four handlers follow one pattern: they pass the money info and decimal value on
        /// unchanged, swap the library sender for the owning device, and do nothing when there are
        /// no subscribers.
        /// </summary>
        private void FeatureSet_Rejected(global::CCTalk.FeatureSets.EscrowFeatureSet featureSet, MoneyInfo moneyInfo, decimal value)
        {
            Rejected?.Invoke(device, moneyInfo, value);
        }

        private void FeatureSet_Escrowed(global::CCTalk.FeatureSets.EscrowFeatureSet featureSet, MoneyInfo moneyInfo, decimal value)
        {
            Escrowed?.Invoke(device, moneyInfo, value);
        }

        private void FeatureSet_Cleared(global::CCTalk.FeatureSets.EscrowFeatureSet featureSet, MoneyInfo moneyInfo, decimal value)
        {
            Cleared?.Invoke(device, moneyInfo, value);
        }

        private void FeatureSet_Accepted(global::CCTalk.FeatureSets.EscrowFeatureSet featureSet, MoneyInfo moneyInfo, decimal value)
        {
            Accepted?.Invoke(device, moneyInfo, value);
        }
    }
}
