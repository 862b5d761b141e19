using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The name and the selection state; the control type only when either was spoken (data grids).
internal sealed class SelectionItemConditionalGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        var name = SpeechGenerators.NameProperty.Lazy(criteria);
        var selection = SpeechGenerators.SelectionItemPattern.Lazy(criteria);
        var types = SpeechGenerators.ControlTypesProperty.Lazy(criteria);
        name.Generate(null);
        selection.Generate(null);
        if (AnyResultReady(new[] { name, selection }))
        {
            types.Generate(null);
        }
        return Task.FromResult(new SpeechNode[] { name, selection, types });
    }
}
