using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The control type, gated by the name (menu bars).
internal sealed class NameGatedControlTypeGenerator : ControlTypeWatcher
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
