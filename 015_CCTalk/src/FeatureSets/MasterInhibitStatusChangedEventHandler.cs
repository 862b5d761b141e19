/*
 * Callback signature passing a master inhibit feature set with its inhibit status as a bool.
 */
namespace CCTalk.FeatureSets {
	public delegate void MasterInhibitStatusChangedEventHandler(MasterInhibitFeatureSet featureSet, bool masterInhibitStatus);
}
