/*
 * Produces speech for radio buttons, whose name and selection item pattern properties the watcher
 * reports; each collection generates name, selection item pattern and control type nodes, in that
 * order.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;

internal sealed class SelectionItemListSpeechType : ControlTypeWatcher
{
	/// <summary>
	/// The control types generator is used in results, but its property is not watched here.
	/// </summary>
	private readonly PropertyIds[] _watchableProperties = new PropertyIds[]
	{
		SpeechGenerators.NameProperty.PropertyId,
		SpeechGenerators.SelectionItemPattern.PropertyId,
	};

	public SelectionItemListSpeechType() : base(ControlTypes.RadioButton)
	{
	}

	public override PropertyIds[] WatchableProperties => _watchableProperties;

	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var selectionItemPatternGenerator = SpeechGenerators.SelectionItemPattern.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		selectionItemPatternGenerator.Generate(null);
		controlTypesGenerator.Generate(null);

		// Completes synchronously; the array order matches the Generate call order above.
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, selectionItemPatternGenerator, controlTypesGenerator });
	}
}
