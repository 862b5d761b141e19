/*
 * Callback signature for the emptied notification, passing a note float feature set and a stored
 * count.
 */
namespace CCTalk.FeatureSets {
	public delegate void NoteFloatEmptiedEventHandler(NoteFloatFeatureSet featureSet, int stored);
}
