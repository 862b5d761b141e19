/*
 * Speaks an element's name, value-pattern value and control type, all generated unconditionally.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class ValuePatternSpeechType : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var valueGenerator = SpeechGenerators.ValuePattern.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		controlTypesGenerator.Generate(null);
		valueGenerator.Generate(null);

		// The value is spoken between the name and the control type, whatever order the nodes were
		// generated in.
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, valueGenerator, controlTypesGenerator });
	}
}
