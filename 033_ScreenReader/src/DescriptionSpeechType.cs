/*
 * Builds the spoken description of an element from its name, help text, full description and
 * control type. All four are produced unconditionally, and the result lists them in an order that
 * differs from the order they are generated in.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class DescriptionSpeechType : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var fullDescriptionGenerator = SpeechGenerators.FullDescriptionProperty.Lazy(generatorSettings);
		var helpTextGenerator = SpeechGenerators.HelpTextProperty.Lazy(generatorSettings);

		// Generate receives null here because each lazy node was already created with
		// generatorSettings.
		nameGenerator.Generate(null);
		controlTypesGenerator.Generate(null);
		fullDescriptionGenerator.Generate(null);
		helpTextGenerator.Generate(null);

		// The spoken order is name, help text, full description, then control type; reordering
		// this array changes what the user hears first.
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, helpTextGenerator, fullDescriptionGenerator, controlTypesGenerator });
	}
}
