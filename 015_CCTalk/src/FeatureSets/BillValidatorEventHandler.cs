/*
 * Callback signature passing a bill validator feature set with an event code and an event type.
 */
using CCTalk.Devices;

namespace CCTalk.FeatureSets {
	public delegate void BillValidatorEventHandler(BillValidatorFeatureSet featureSet, BillValidatorEventCode eventCode, BillValidatorEventType eventType);
}
