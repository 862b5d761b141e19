using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The name, then the control type when there is a name (hyperlinks).
internal sealed class HyperlinkGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        var name = SpeechGenerators.NameProperty.Lazy(criteria);
        var types = SpeechGenerators.ControlTypesProperty.Lazy(criteria);
        name.Generate(null);
        if (name.HasResult)
        {
            types.Generate(null);
        }
        return Task.FromResult(new SpeechNode[] { name, types });
    }
}
