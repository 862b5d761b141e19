/*
 * Speaks an element by its name alone and adds its control type only when a name was produced.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;

internal sealed class NameSpeechType : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);

		nameGenerator.Generate(null);

		// An element without a name is left completely silent, because the control type is skipped
		// as well.
		if (nameGenerator.HasResult)
			controlTypesGenerator.Generate(null);

		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, controlTypesGenerator });
	}
}
