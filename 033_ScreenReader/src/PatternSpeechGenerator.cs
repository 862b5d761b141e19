/*
 * Turns a UI Automation control pattern into speech. The settings give the pattern id, an optional
 * availability property and a converter that maps the pattern object to text or a text range.
 * Generate checks availability, fetches the pattern, converts it, and then chooses the speaking
 * culture, the translatability and the SayAs mode, with per-result and per-call values overriding
 * the defaults.
 */
using GarmeVan.ScreenReader.Speech.Generators;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;
using System;
using System.Linq;
using System.Speech.Synthesis;

internal sealed class PatternSpeechGenerator<T> : SpeechGenerator, IPatternSpeechGenerator where T : class
{
    public sealed class GeneratorSettings : SpeechGenerator.GeneratorSettings
    {
        public readonly PatternIds PatternId;
        public readonly PropertyIds IsAvailablePropertyId;

        /// <summary>
        /// Null means "derive from IsTranslatable": the element's culture is used only for
        /// untranslatable text.
        /// </summary>
        public bool? SpeakWithElementCulture;

        public SayAs SayAs = SayAs.Text;

        public bool IsTranslatable = false;

        public readonly ElementHandler<T> PatternToTextConverter;

        public GeneratorSettings(PatternIds patternId, PropertyIds isAvailablePropertyId, ElementHandler<T> patternToTextConverter)
        {
            PatternId = patternId;
            IsAvailablePropertyId = isAvailablePropertyId;
            PatternToTextConverter = patternToTextConverter;
        }

        /// <summary>
        /// Omitting the availability property leaves it at default, which disables the availability
        /// check in Generate and keeps it out of NeededProperties.
        /// </summary>
        public GeneratorSettings(PatternIds patternId, ElementHandler<T> patternToTextConverter)
            : this(patternId, default, patternToTextConverter)
        {
        }
    }

    private readonly GeneratorSettings _generatorSettings;
    private readonly bool _defaultSpeakWithElementCulture;

    public PatternSpeechGenerator(GeneratorSettings generatorSettings) : base(generatorSettings)
    {
        _generatorSettings = generatorSettings;

        // Example: IsTranslatable true with SpeakWithElementCulture unset gives false, so null is
        // passed as the culture; with IsTranslatable false it gives true.
        _defaultSpeakWithElementCulture = generatorSettings.SpeakWithElementCulture ?? !generatorSettings.IsTranslatable;
    }

    public PatternIds PatternId => _generatorSettings.PatternId;

    /// <summary>
    /// The availability property is requested only when one was configured; the default id serves
    /// as "none".
    /// </summary>
    public override PropertyIds[] NeededProperties => base.NeededProperties
        .Concat((_generatorSettings.IsAvailablePropertyId != default(PropertyIds)) ? new[] { _generatorSettings.IsAvailablePropertyId } : Array.Empty<PropertyIds>())
        .ToArray();

    public override PatternIds[] NeededPatterns => base.NeededPatterns.Concat(new[] { PatternId }).ToArray();

    public override Result Generate(Settings settings)
    {
        // If the availability flag reads false, nothing is spoken and the pattern itself is never
        // fetched.
        if (_generatorSettings.IsAvailablePropertyId != default(PropertyIds) && !settings.Element.Properties.From<bool>(_generatorSettings.IsAvailablePropertyId).Value)
            return Result.Empty;

        var element = settings.Element.Patterns.From<T>(PatternId).Value;

        if (element == null)
            return Result.Empty;

        var patternText = _generatorSettings.PatternToTextConverter.Invoke(element, settings.Element);

        // A converter result carrying neither text nor a range extraction counts as empty, the
        // same as a null result.
        if (patternText == null || (patternText.Text == null && patternText.TextRangeExtraction == null))
            return Result.Empty;

        // Values set on the converter's result take precedence over the generator's defaults.
        var speakInElementLanguage = patternText.SpeakInElementLanguage ?? _defaultSpeakWithElementCulture;
        var isTranslatable = patternText.IsTranslatable ?? _generatorSettings.IsTranslatable;

        // When text is present it wins over a range extraction, and only text results receive the
        // OnPostTranslation callback.
        if (patternText.Text != null)
            return BuildTextResult(patternText.Text, speakInElementLanguage ? settings.ElementCulture : null,
                isTranslatable, settings.SayAs ?? _generatorSettings.SayAs, patternText.OnPostTranslation);

        // A SayAs passed by the caller overrides the one configured for this generator.
        return BuildRangeResult(patternText.TextRangeExtraction, speakInElementLanguage ? settings.ElementCulture : null, isTranslatable, settings.SayAs ?? _generatorSettings.SayAs);
    }
}
