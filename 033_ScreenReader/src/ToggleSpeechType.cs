/*
 * Speaks a checkbox as its name, toggle state and control type, and re-announces when the name or
 * toggle state changes.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;

internal sealed class ToggleSpeechType : ControlTypeWatcher
{
	/// <summary>
	/// A state flip alone is enough to trigger a new announcement through the toggle pattern's
	/// property.
	/// </summary>
	private readonly PropertyIds[] _watchableProperties = new PropertyIds[]
	{
		SpeechGenerators.NameProperty.PropertyId,
		SpeechGenerators.TogglePattern.PropertyId,
	};

	public ToggleSpeechType() : base(ControlTypes.CheckBox)
	{
	}

	public override PropertyIds[] WatchableProperties => _watchableProperties;

	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var togglePatternGenerator = SpeechGenerators.TogglePattern.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		controlTypesGenerator.Generate(null);
		togglePatternGenerator.Generate(null);

		// The toggle state is generated after the control type but is placed before it in the
		// spoken output, so the state is heard right after the name.
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { nameGenerator, togglePatternGenerator, controlTypesGenerator });
	}
}
