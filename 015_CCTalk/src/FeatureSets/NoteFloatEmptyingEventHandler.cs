/*
 * Callback signature for the emptying notification, passing a note float feature set and a stored
 * count.
 */
namespace CCTalk.FeatureSets {
	public delegate void NoteFloatEmptyingEventHandler(NoteFloatFeatureSet featureSet, int stored);
}
