/*
 * Speaks only an element's control type, generating one lazy node synchronously and returning it
 * in a completed task.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation.Enums;

sealed class ControlTypesGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings sender, SpeechGenerator.Settings settings)
    {
        var ct = SpeechGenerators.ControlTypesProperty.Lazy(settings);
        ct.Generate(null);
        return Task.FromResult(new SpeechNode[] { ct });
    }
}
