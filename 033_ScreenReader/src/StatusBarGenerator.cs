/*
 * Builds a status bar's speech by running the name generator first and the control-type generator
 * only after a name results, then returns both nodes.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

sealed class StatusBarGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings sender, SpeechGenerator.Settings settings)
    {
        var name = SpeechGenerators.NameProperty.Lazy(settings);
        var ct   = SpeechGenerators.ControlTypesProperty.Lazy(settings);
        name.Generate(null);
        if (name.HasResult) ct.Generate(null);   // Only speak the control type if we have a name.
        // The control-type node is returned even when it was never generated.
        return Task.FromResult(new SpeechNode[] {name, ct});
    }
}
