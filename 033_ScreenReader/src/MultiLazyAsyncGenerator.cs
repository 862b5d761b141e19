/*
 * Builds the speech for windows, but only for windows that have no child matching the default
 * search condition. A window with such a child yields no speech nodes at all. Otherwise name, help
 * text and selection-item speech are generated. Control type speech is added only when
 * AnyResultReady reports one of those three as ready.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Search;
using GarmeVan.UIAutomation.ValueQuery;

internal sealed class MultiLazyAsyncGenerator : ControlTypeWatcher
{
    public MultiLazyAsyncGenerator() : base(ControlTypes.Window)
    {
    }

    protected override async Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings settings,
        SpeechGenerator.Settings speechGeneratorSettings)
    {
        var nameSpeech = SpeechGenerators.NameProperty.Lazy(speechGeneratorSettings);
        var controlTypesSpeech = SpeechGenerators.ControlTypesProperty.Lazy(speechGeneratorSettings);
        var helpTextSpeech = SpeechGenerators.HelpTextProperty.Lazy(speechGeneratorSettings);
        var selectionItemSpeech = SpeechGenerators.SelectionItemPattern.Lazy(speechGeneratorSettings);

        // Searches only the window's direct children, with the window itself as the search root,
        // for the first element matching the default condition.
        var nextElement = await settings.ScreenReader.FindNextElementByConditionAsync(settings.DefaultSearchCondition,
            SearchDirection.Next, settings.Element, TreeScope.Children, settings.Element, settings.CancellationToken);

        if (nextElement != null)
        {
            return Array.Empty<SpeechNode>();
        }

        nameSpeech.Generate();
        helpTextSpeech.Generate();
        selectionItemSpeech.Generate();

        if (AnyResultReady(new[] { nameSpeech, helpTextSpeech, selectionItemSpeech }))
        {
            controlTypesSpeech.Generate();
        }

        // The returned order differs from the generation order: control type sits between help
        // text and selection item. Its node is returned even when Generate was never called on it.
        return new[]
        {
            nameSpeech,
            helpTextSpeech,
            controlTypesSpeech,
            selectionItemSpeech,
        };
    }
}
