/*
 * Speaks a landmark region: its landmark type, name and full description. The localized control
 * type is added only when a name or description exists and the element's ARIA role is not
 * "landmark", so a generic type word is not spoken on its own.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class LandmarkSpeechType : ControlTypeWatcher
{
	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var fullDescriptionGenerator = SpeechGenerators.FullDescriptionProperty.Lazy(generatorSettings);
		var landmarkTypeGenerator = SpeechGenerators.LandmarkTypeProperty.Lazy(generatorSettings);
		var controlTypeGenerator = SpeechGenerators.LocalizedControlTypesProperty.Lazy(generatorSettings);

		// The landmark type is generated first, although the returned array places it after the
		// name and description.
		landmarkTypeGenerator.Generate(null);
		nameGenerator.Generate(null);
		fullDescriptionGenerator.Generate(null);

		// Example: a region with name "Search" and an ARIA role other than "landmark" also speaks
		// its localized control type; with AriaRole "landmark", or with no name and no
		// description, it does not.
		if (AnyResultReady(new SpeechNode[] { nameGenerator, fullDescriptionGenerator }) &&
			settings.Element.Properties.AriaRole.Value != "landmark")
		{
			controlTypeGenerator.Generate(null);
		}

		return Task.FromResult<SpeechNode[]>(
			new SpeechNode[] { nameGenerator, fullDescriptionGenerator, landmarkTypeGenerator, controlTypeGenerator });
	}
}
