/*
 * Speech generator pairing an element's name with its control type and returning the two nodes as
 * a completed task.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class NameTypeSpeechGeneratorPlain : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings a_sgs, SpeechGenerator.Settings a_s)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(a_s);
		SpeechNode controlType = SpeechGenerators.ControlTypesProperty.Lazy(a_s);
		name.Generate();
		// An element without name commands leaves the control type node ungenerated.
		if (name.HasResult)
		{
			controlType.Generate();
		}
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { name, controlType });
	}
}
