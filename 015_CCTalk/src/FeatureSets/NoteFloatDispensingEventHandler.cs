/*
 * Callback signature passing a note float feature set with remaining and paid counts as ints.
 */
namespace CCTalk.FeatureSets {
	public delegate void NoteFloatDispensingEventHandler(NoteFloatFeatureSet featureSet, int remain, int paid);
}
