using System;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

// Nothing is spoken (title bars).
internal sealed class EmptySettingsGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        return Task.FromResult(Array.Empty<SpeechNode>());
    }
}
