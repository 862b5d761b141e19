/*
 * Exposes a coin acceptor over RPC. It passes coin table reads and writes to the library object
 * and re-raises the library's money error event with the CCTalkDevice as sender.
 */
using CCTalk;
using CCTalk.Devices;
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class CoinAcceptorFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.CoinAcceptorFeatureSet>
    {
        public CoinAcceptorFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.CoinAcceptorFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.CoinAcceptor, featureSet)
        {
            featureSet.MoneyError += FeatureSet_MoneyError;
        }

        /// <summary>
        /// Passes the library error code on unchanged and replaces the library sender with the
        /// owning device.
        /// </summary>
        private void FeatureSet_MoneyError(global::CCTalk.FeatureSets.CoinAcceptorFeatureSet featureSet, CoinAcceptorErrorCode errorCode)
        {
            MoneyError?.Invoke(device, errorCode);
        }
        #region RPC Events
        [RPC(CacheType = CacheType.Never)]
        public event CoinAcceptorMoneyErrorEventHandler MoneyError;
        #endregion

        #region RPC Functions
        /// <summary>
        /// The coin position is passed to the library unchanged.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public CoinInfo GetCoinInfo(byte coinPosition)
            => featureSet.GetCoinInfo(coinPosition);

        /// <summary>
        /// The bool is the library's own result and is returned as is.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public bool SetCoinInfo(byte coinPosition, CoinInfo coinInfo)
            => featureSet.SetCoinInfo(coinPosition, coinInfo);

        [RPC(CacheType = CacheType.Never)]
        public CoinInfo[] GetCoinInfos()
            => featureSet.GetCoinInfos();
        #endregion
    }
}
