/*
 * Produces no speech for its control type: it returns an empty, already completed node array.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation.Enums;

sealed class EmptyControlTypeGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings sender, SpeechGenerator.Settings settings)
        => Task.FromResult(System.Array.Empty<SpeechNode>());
}
