/*
 * Speech generator that always generates an element's name, then its selection item state, then
 * its control type, and returns all three nodes in that order as an already completed task.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class NameSelectionSpeechGenerator : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings a_sgs, SpeechGenerator.Settings a_s)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(a_s);
		SpeechNode controlType = SpeechGenerators.ControlTypesProperty.Lazy(a_s);
		SpeechNode selectionItem = SpeechGenerators.SelectionItemPattern.Lazy(a_s);
		name.Generate();
		selectionItem.Generate();
		controlType.Generate();
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { name, selectionItem, controlType });
	}
}
