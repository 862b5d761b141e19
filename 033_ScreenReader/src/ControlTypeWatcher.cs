/*
 * Base for per-control-type speech generation. Subclasses implement CollectResultsAsync, and
 * GenerateResultsAsync wraps it: it builds generator settings that prefer current values, clears
 * later duplicate nodes, and returns only nodes that still hold a result. WatchableProperties lets
 * a subclass name the property IDs it reacts to; by default it lists none.
 */
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;

internal abstract class ControlTypeWatcher
{
    public readonly ControlTypes ControlType;


    protected ControlTypeWatcher()
    {
    }

    protected ControlTypeWatcher(ControlTypes controlType)
    {
        ControlType = controlType;

    }

    public virtual PropertyIds[] WatchableProperties { get; } = Array.Empty<PropertyIds>();

    protected abstract Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings settings, SpeechGenerator.Settings generatorSettings);

    public async Task<SpeechGenerator.Result[]> GenerateResultsAsync(SpeechControlTypeGenerateSettings settings)
    {
        var generatorSettings = new SpeechGenerator.Settings(settings.Element, settings.ScreenReader);
        generatorSettings.PreferCurrentValue = true;
        var results = (await CollectResultsAsync(settings, generatorSettings)
            .ConfigureAwait(false)).ToArray();

        RemoveRedundantElements(results);


        return results.Where(x => x.HasResult).Select(x => x.Result).ToArray();
    }

    /// <summary>
    /// Each node with a result resets every later node whose text commands equal its own, so the
    /// first occurrence wins. Example: nodes with texts A, B, A keep A and B and reset the third.
    /// </summary>
    private static void RemoveRedundantElements(SpeechNode[] results)
    {
        for (int j = 0; j < results.Length; j++)
        {
            var current = results[j];
            // Nodes already reset are skipped, so they cannot clear later nodes.
            if (!current.HasResult) continue;
            for (int i = j + 1; i < results.Length; i++)
            {
                var result = results[i];
                if (result.HasResult)
                {
                    var eq = current.EqualTextCommands(result);
                    if (!eq)
                        continue;
                    result.Reset();
                }

            }

        }
    }

    /// <summary>
    /// Lets subclasses check whether any collected node produced speech.
    /// </summary>
    protected static bool AnyResultReady(SpeechNode[] result)
    {
        return result.Any(x => x.HasResult);
    }
}
