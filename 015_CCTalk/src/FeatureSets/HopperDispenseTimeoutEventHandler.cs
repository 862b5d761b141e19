/*
 * Callback signature for hopper dispense timeouts, whose only argument is the hopper feature set.
 */
namespace CCTalk.FeatureSets {
	public delegate void HopperDispenseTimeoutEventHandler(HopperFeatureSet hopper);
}
