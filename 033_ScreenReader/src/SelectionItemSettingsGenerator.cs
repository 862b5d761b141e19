using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The name, the selection state and the control type (tab items).
internal sealed class SelectionItemSettingsGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        var name = SpeechGenerators.NameProperty.Lazy(criteria);
        var selection = SpeechGenerators.SelectionItemPattern.Lazy(criteria);
        var types = SpeechGenerators.ControlTypesProperty.Lazy(criteria);
        name.Generate(null);
        selection.Generate(null);
        types.Generate(null);
        return Task.FromResult(new SpeechNode[] { name, selection, types });
    }
}
