/*
 * Callback signature for escrow notifications, whose only argument is the escrow feature set.
 */
namespace CCTalk.FeatureSets {
	public delegate void EscrowEventHandler(EscrowFeatureSet featureSet);
}
