using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// The name, the help text and the control type (split buttons).
internal sealed class HelpTextGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        var name = SpeechGenerators.NameProperty.Lazy(criteria);
        var helpText = SpeechGenerators.HelpTextProperty.Lazy(criteria);
        var types = SpeechGenerators.ControlTypesProperty.Lazy(criteria);
        name.Generate(null);
        helpText.Generate(null);
        types.Generate(null);
        return Task.FromResult(new SpeechNode[] { name, helpText, types });
    }
}
