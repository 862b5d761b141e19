/*
 * Speaks list, menu, tab and tree items as name, selection state and control type. All three nodes
 * are generated unconditionally, one after another.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;

internal sealed class NameControlSpeechGenerator : ControlTypeWatcher
{
    public NameControlSpeechGenerator() : base(ControlTypes.ListItem | ControlTypes.MenuItem |
                                               ControlTypes.TabItem | ControlTypes.TreeItem)
    {
    }

    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings settings,
        SpeechGenerator.Settings speechGeneratorSettings)
    {
        var nameSpeech = SpeechGenerators.NameProperty.Lazy(speechGeneratorSettings);
        var controlTypesSpeech = SpeechGenerators.ControlTypesProperty.Lazy(speechGeneratorSettings);
        var selectionItemSpeech = SpeechGenerators.SelectionItemPattern.Lazy(speechGeneratorSettings);

        nameSpeech.Generate();

        selectionItemSpeech.Generate();

        controlTypesSpeech.Generate();

        // Nothing is awaited, so the nodes are wrapped in an already completed task. The caller
        // receives them in this array order.
        return Task.FromResult(new[]
        {
            nameSpeech,
            selectionItemSpeech,
            controlTypesSpeech,
        });
    }
}
