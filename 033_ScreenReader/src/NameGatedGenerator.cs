using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The name; the control type only when there is a name (menus).
internal sealed class NameGatedGenerator : ControlTypeWatcher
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
