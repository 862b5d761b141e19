/*
 * Callback signature passing a coin acceptor feature set with the error code it reports.
 */
using CCTalk.Devices;

namespace CCTalk.FeatureSets {
	public delegate void CoinAcceptorMoneyErrorEventHandler(CoinAcceptorFeatureSet featureSet, CoinAcceptorErrorCode errorCode);
}
