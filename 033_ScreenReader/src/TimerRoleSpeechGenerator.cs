/*
 * Speaks text elements and handles them differently when an ancestor's ARIA role matches a
 * string-table entry. In that case text-pattern speech is skipped and the name is spoken with
 * SayAs.Time. Otherwise the text pattern is tried first and the name serves as the fallback.
 */
using System.Speech.Synthesis;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Search;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class TimerRoleSpeechGenerator : ControlTypeWatcher
{
    public TimerRoleSpeechGenerator() : base(ControlTypes.Text)
    {
    }

    /// <summary>
    /// Lists the name property and the Value pattern's value as the properties watched for this
    /// control type.
    /// </summary>
    public override PropertyIds[] WatchableProperties { get; } =
    {
        SpeechGenerators.NameProperty.PropertyId,
        PropertyIds.ValueValueProperty,
    };

    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings settings,
        SpeechGenerator.Settings speechGeneratorSettings)
    {
        var nameSpeech = SpeechGenerators.NameProperty.Lazy(speechGeneratorSettings);
        var maskedTextPatternSpeech = SpeechGenerators.ControlTypesProperty.Lazy(speechGeneratorSettings);
        var textPatternSpeech = SpeechGenerators.TextPattern.Lazy(speechGeneratorSettings);

        // Walks upward through group and text elements, looking for one with the matching ARIA
        // role. Any other control type stops the walk, so only an unbroken chain of group and text
        // ancestors can count.
        var parent = settings.Element.GetInProcessRootElementSafe(
            settings.ScreenReader.GetTreeWalker(), null,
            element =>
            {
                var controlType = element.Properties.ControlType.Value;

                if (controlType == ControlTypes.Group || controlType == ControlTypes.Text)
                {
                    return element.Properties.AriaRole.Value == SpeechStringTable.GetString(1245144771)
                        ? UIAutomationElementSearchCallbackResult.Found
                        : UIAutomationElementSearchCallbackResult.Continue;
                }

                return UIAutomationElementSearchCallbackResult.Stop;
            });

        var isInTimerRole = parent != null;

        if (!isInTimerRole)
        {
            textPatternSpeech.Generate();
        }

        // The name is generated only when text-pattern speech has no result. In the timer-role
        // case that node was never generated.
        if (!textPatternSpeech.HasResult)
        {
            nameSpeech.Generate(speechSettings =>
            {
                if (isInTimerRole)
                {
                    speechSettings.SayAs = SayAs.Time;
                }

                return speechSettings;
            });
        }

        return Task.FromResult(new[]
        {
            nameSpeech,
            textPatternSpeech,
            maskedTextPatternSpeech,
        });
    }
}
