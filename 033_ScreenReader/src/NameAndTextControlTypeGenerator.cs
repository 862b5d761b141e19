using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The name, the text, and the control type when there is a name (documents).
internal sealed class NameAndTextControlTypeGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        var name = SpeechGenerators.NameProperty.Lazy(criteria);
        var text = SpeechGenerators.TextPattern.Lazy(criteria);
        var types = SpeechGenerators.ControlTypesProperty.Lazy(criteria);
        name.Generate(null);
        text.Generate(null);
        if (name.HasResult)
        {
            types.Generate(null);
        }
        return Task.FromResult(new SpeechNode[] { name, text, types });
    }
}
