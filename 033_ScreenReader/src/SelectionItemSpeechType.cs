/*
 * Produces speech for a selection item from three lazily created generators, run and returned as
 * name, selection item pattern and control type nodes.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;

internal sealed class SelectionItemSpeechType : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var selectionItemPatternGenerator = SpeechGenerators.SelectionItemPattern.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		selectionItemPatternGenerator.Generate(null);
		controlTypesGenerator.Generate(null);

		// Completes synchronously; the control types generator, created second, is generated and
		// returned last.
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, selectionItemPatternGenerator, controlTypesGenerator });
	}
}
