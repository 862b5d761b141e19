/*
 * Builds the speech for a control from its name, value and control types. All three are generated
 * unconditionally, then returned with the value placed between the name and the types.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class NameValueAndControlTypesGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        var name = SpeechGenerators.NameProperty.Lazy(criteria);
        var types = SpeechGenerators.ControlTypesProperty.Lazy(criteria);
        var value = SpeechGenerators.ValuePattern.Lazy(criteria);
        name.Generate(null);
        types.Generate(null);
        value.Generate(null);

        // The array order (name, value, types) differs from the generation order above; the array
        // order is the one returned.
        return Task.FromResult(new SpeechNode[] { name, value, types });
    }
}
