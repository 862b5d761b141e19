/*
 * Callback signature for hopper status, passing an event id and remaining, paid and unpaid coin
 * counts as bytes, so each count runs from 0 to 255.
 */
namespace CCTalk.FeatureSets {
	public delegate void HopperStatusUpdateEventHandler(HopperFeatureSet hopper, byte eventId, byte remainingCoins, byte paidCoins, byte unpaidCoins);
}
