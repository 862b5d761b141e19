/*
 * Says nothing for matching elements, returning an empty node array as a completed task.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

sealed class EmptyListGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings sender, SpeechGenerator.Settings settings)
        => Task.FromResult(System.Array.Empty<SpeechNode>());
}
