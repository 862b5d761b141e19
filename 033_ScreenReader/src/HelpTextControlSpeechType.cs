/*
 * Announces an element by name and help text. The control type is added only when at least one of
 * those produced something, so an element with neither stays silent.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class HelpTextControlSpeechType : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var helpTextGenerator = SpeechGenerators.HelpTextProperty.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		helpTextGenerator.Generate(null);

		// With no name and no help text ready, the control type node is left ungenerated and
		// contributes nothing.
		if (AnyResultReady(new SpeechNode[] { nameGenerator, helpTextGenerator }))
			controlTypesGenerator.Generate(null);

		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, helpTextGenerator, controlTypesGenerator });
	}
}
