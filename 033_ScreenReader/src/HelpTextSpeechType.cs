/*
 * Speaks a button as its name, help text and control type, all generated unconditionally. It
 * re-announces when the name or the help text changes.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class HelpTextSpeechType : ControlTypeWatcher
{
	/// <summary>
	/// Only these two properties trigger a re-announcement; a change in control type alone does
	/// not.
	/// </summary>
	private readonly PropertyIds[] _watchableProperties = new PropertyIds[]
	{
		SpeechGenerators.NameProperty.PropertyId,
		SpeechGenerators.HelpTextProperty.PropertyId,
	};

	/// <summary>
	/// The watcher is bound to the Button control type through the base constructor.
	/// </summary>
	public HelpTextSpeechType() : base(ControlTypes.Button)
	{
	}

	public override PropertyIds[] WatchableProperties => _watchableProperties;

	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var helpTextGenerator = SpeechGenerators.HelpTextProperty.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		helpTextGenerator.Generate(null);
		// The control type is generated even when the name and help text are empty, so a bare
		// button still announces its type.
		controlTypesGenerator.Generate(null);

		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, helpTextGenerator, controlTypesGenerator });
	}
}
