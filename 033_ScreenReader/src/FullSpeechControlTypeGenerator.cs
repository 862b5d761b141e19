/*
 * Builds speech for an element's name, help text and control types without awaiting anything, so
 * it returns an already completed task.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class FullSpeechControlTypeGenerator : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		SpeechNode controlTypes = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		SpeechNode helpText = SpeechGenerators.HelpTextProperty.Lazy(generatorSettings);
		name.Generate(null);
		helpText.Generate(null);
		// Control types are generated only when AnyResultReady reports a result for name or help
		// text. Otherwise the returned array still holds the control-type node, ungenerated.
		if (ControlTypeWatcher.AnyResultReady(new SpeechNode[] { name, helpText }))
		{
			controlTypes.Generate(null);
		}
		return Task.FromResult(new SpeechNode[3] { name, helpText, controlTypes });
	}
}
