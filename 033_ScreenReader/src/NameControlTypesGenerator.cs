/*
 * Speaks an element's name and its control types, and skips the control types when the name
 * produced nothing.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class NameControlTypesGenerator : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		SpeechNode controlTypes = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		name.Generate(null);
		if (name.HasResult)
		{
			controlTypes.Generate(null);
		}
		// The order is name, then control types. The second node is returned even if it was never
		// generated.
		return Task.FromResult(new SpeechNode[2] { name, controlTypes });
	}
}
