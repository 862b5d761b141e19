/*
 * Speaks an edit field: its name, range value, password state, text content and control type. The
 * text is read only for non-password fields. An empty text result is replaced with a standard
 * "empty value" description so the field never sounds silent.
 */
using System.Speech.Synthesis;
using System.Threading.Tasks;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class EditFieldSpeechType : ControlTypeWatcher
{
	/// <summary>
	/// A change to any of these properties makes this watcher re-announce the field.
	/// </summary>
	private readonly PropertyIds[] _watchableProperties = new PropertyIds[]
	{
		SpeechGenerators.NameProperty.PropertyId,
		PropertyIds.Value_Value,
		PropertyIds.RangeValue_Value,
	};

	public EditFieldSpeechType() : base(ControlTypes.Edit)
	{
	}

	public override PropertyIds[] WatchableProperties => _watchableProperties;

	protected override Task<SpeechNode[]> CollectResultsAsync(GarmeVan.ScreenReader.Speech.SpeechControlTypes.SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings)
	{
		var nameGenerator = SpeechGenerators.NameProperty.Lazy(generatorSettings);
		var controlTypesGenerator = SpeechGenerators.ControlTypesProperty.Lazy(generatorSettings);
		var rangeValueGenerator = SpeechGenerators.RangeValuePattern.Lazy(generatorSettings);
		var isPasswordGenerator = SpeechGenerators.IsPasswordProperty.Lazy(generatorSettings);
		SpeechNode textPatternGenerator =
			SpeechGenerators.TextPattern.Lazy(generatorSettings);

		nameGenerator.Generate(null);
		controlTypesGenerator.Generate(null);
		rangeValueGenerator.Generate(null);
		isPasswordGenerator.Generate(null);

		// For a password field the text pattern is never generated, so its contents are not
		// spoken; the node still appears in the returned array.
		if (!settings.Element.Properties.IsPassword.Value)
		{
			textPatternGenerator.Generate(null);
			// An edit with no text gets an explicit ElementValueEmpty phrase that is not
			// translated and is read as plain text with no culture.
			if (!textPatternGenerator.HasTextResult)
			{
				textPatternGenerator.SetResult(SpeechGenerator.BuildTextResult(textPatternGenerator.Generator,
					AccessibilityDescriptions.ElementValueEmpty, null, true, SayAs.Text, null));
			}
		}
		// The text comes after the password flag and before the control type.
		return Task.FromResult<SpeechNode[]>(new SpeechNode[]
						{ nameGenerator, rangeValueGenerator, isPasswordGenerator, textPatternGenerator, controlTypesGenerator });
	}
}
