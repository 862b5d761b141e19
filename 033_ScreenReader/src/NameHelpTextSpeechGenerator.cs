/*
 * Speech generator that speaks an element's name and help text, and adds the control type only
 * when either of those produced commands; it returns the three nodes in name, help text, type
 * order as an already completed task.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class NameHelpTextSpeechGenerator : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings a_sgs, SpeechGenerator.Settings a_s)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(a_s);
		SpeechNode controlType = SpeechGenerators.ControlTypesProperty.Lazy(a_s);
		SpeechNode helpText = SpeechGenerators.HelpTextProperty.Lazy(a_s);
		name.Generate();
		helpText.Generate();
		if (name.HasResult || helpText.HasResult)
		{
			controlType.Generate();
		}
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { name, helpText, controlType });
	}
}
