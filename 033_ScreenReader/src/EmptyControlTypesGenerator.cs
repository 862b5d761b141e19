/*
 * Supplies no speech nodes for a control type, returning an already-completed task that holds an
 * empty array.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

internal sealed class EmptyControlTypesGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(
        SpeechControlTypeGenerateSettings generateInfo, SpeechGenerator.Settings criteria)
    {
        return Task.FromResult(Array.Empty<SpeechNode>());
    }
}
