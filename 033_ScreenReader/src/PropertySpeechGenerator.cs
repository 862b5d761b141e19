/*
 * Turns one UI Automation property into speech. The constructor settles default language flags
 * from the settings. Generate reads the property, optionally converts it, and builds either a text
 * result or a text-range result.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using GarmeVan.ScreenReader.Speech.Generators;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;

/// <summary>
/// A generator that speaks the value of a single property.
/// </summary>
/// <typeparam name="T">The type of the property's value.</typeparam>
class PropertySpeechGenerator<T> : SpeechGenerator, IPropertySpeechGenerator
{
    readonly bool prepareApplicationLanguageDetectionIfAuto;
    readonly bool forceElementCulture;
    readonly PropertyGeneratorSettings propertySettings;

    public PropertySpeechGenerator(PropertyGeneratorSettings settings) : base(settings)
    {
        propertySettings = settings;
        // IsTranslatable wins if set; otherwise a converter implies translatable. Element culture
        // defaults to the opposite. With no converter and no overrides, translatable is false and
        // element culture true. With a converter, it is the reverse.
        prepareApplicationLanguageDetectionIfAuto
            = settings.IsTranslatable
            ?? settings.ValueToTextConverter != null;
        forceElementCulture = settings.SpeakWithElementCulture
            ?? !prepareApplicationLanguageDetectionIfAuto;
    }

    public override PropertyIds[] NeededProperties => base.NeededProperties.Concat(new[] {PropertyId}).ToArray();
    public        PropertyIds     PropertyId       => propertySettings.PropertyId;

    public override Result Generate(Settings settings)
    {
        // Always forces the current value. When the caller prefers it, any preference other than
        // the enum's default value also allows it.
        var preferCurrentValue = propertySettings.PreferCurrentValue == CurrentValuePreference.Always;
        if (settings.PreferCurrentValue)
            if (propertySettings.PreferCurrentValue != default(CurrentValuePreference))
                preferCurrentValue = true;
        var value    = preferCurrentValue ? settings.Element.Properties.From<T>(PropertyId).CurrentValue : settings.Element.Properties.From<T>(PropertyId).Value;
        string valueText = null;

        if (value == null)
            return Result.Empty;

        if (propertySettings.ValueToTextConverter == null)
        {
            valueText = value.ToString();
            return BuildTextResult(valueText, forceElementCulture ? settings.ElementCulture : null, prepareApplicationLanguageDetectionIfAuto, settings.SayAs ?? propertySettings.SayAs, null);
        }

        var conversionResult = propertySettings.ValueToTextConverter.Invoke(value, settings.Element);

        // A converter that returns null, or neither text nor a range, yields nothing to speak.
        if (conversionResult == null || (conversionResult.Text == null && conversionResult.TextRangeExtraction == null))
            return Result.Empty;

        // Per-conversion overrides fall back to the flags derived in the constructor.
        var speakInElementLanguage = conversionResult.SpeakInElementLanguage ?? forceElementCulture;
        var isTranslatable         = conversionResult.IsTranslatable         ?? prepareApplicationLanguageDetectionIfAuto;    // When automatic translation may kick in, prepare the detection.
        // Text takes precedence over a range extraction, and only text results get the
        // post-translation hook.
        if (conversionResult.Text != null)
            return BuildTextResult(conversionResult.Text, speakInElementLanguage ? settings.ElementCulture : null, isTranslatable, settings.SayAs ?? propertySettings.SayAs, conversionResult.OnPostTranslation);
        return BuildRangeResult(conversionResult.TextRangeExtraction, speakInElementLanguage ? settings.ElementCulture : null, isTranslatable, settings.SayAs ?? propertySettings.SayAs);
    }

    /// <summary>
    /// Converting a bare PropertyIds gives settings with no converter, SayAs Text and WhenForced.
    /// Null culture and translation flags mean "derive in the generator's constructor".
    /// </summary>
    internal class PropertyGeneratorSettings : GeneratorSettings { public readonly GarmeVan.UIAutomation.Enums.PropertyIds PropertyId; public readonly ElementHandler<T> ValueToTextConverter; public PropertyGeneratorSettings(GarmeVan.UIAutomation.Enums.PropertyIds propertyId, ElementHandler<T> valueToTextConverter = null) { this.PropertyId = propertyId; this.ValueToTextConverter = valueToTextConverter; } public static implicit operator PropertyGeneratorSettings(GarmeVan.UIAutomation.Enums.PropertyIds propertyId) => new PropertyGeneratorSettings(propertyId); public bool? SpeakWithElementCulture; public bool? IsTranslatable; public System.Speech.Synthesis.SayAs SayAs = System.Speech.Synthesis.SayAs.Text; public CurrentValuePreference PreferCurrentValue = CurrentValuePreference.WhenForced; }
}
