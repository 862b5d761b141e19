/*
 * Speech generator that speaks an element's name and value, and adds the control type only when
 * AnyResultReady reports a result for either of them. The completed task holds the nodes in name,
 * value, type order.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class NameValueSpeechGenerator : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings a_sgs, SpeechGenerator.Settings a_s)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(a_s);
		SpeechNode controlType = SpeechGenerators.ControlTypesProperty.Lazy(a_s);
		SpeechNode value = SpeechGenerators.ValuePattern.Lazy(a_s);
		name.Generate();
		value.Generate();
		if (ControlTypeWatcher.AnyResultReady(new SpeechNode[] { value, name }))
		{
			controlType.Generate();
		}
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { name, value, controlType });
	}
}
