/*
 * Callback signature passing a note float feature set with paid and unpaid counts as ints.
 */
namespace CCTalk.FeatureSets {
	public delegate void NoteFloatDispensingFailedEventHandler(NoteFloatFeatureSet featureSet, int paid, int unpaid);
}
