/*
 * Callback signature passing a note float feature set and the paid count as an int.
 */
namespace CCTalk.FeatureSets {
	public delegate void NoteFloatDispensedEventHandler(NoteFloatFeatureSet featureSet, int paid);
}
