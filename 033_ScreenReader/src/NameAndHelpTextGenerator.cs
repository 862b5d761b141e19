/*
 * Speaks an element's name and help text. It adds the control type only when at least one of them
 * produced something, so an element with neither gives no control-type speech.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;

sealed class NameAndHelpTextGenerator : ControlTypeWatcher
{
    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings sender, SpeechGenerator.Settings settings)
    {
        var name = SpeechGenerators.NameProperty.Lazy(settings);
        var ct   = SpeechGenerators.ControlTypesProperty.Lazy(settings);
        var help = SpeechGenerators.HelpTextProperty.Lazy(settings);
        name.Generate(null);
        help.Generate(null);
        if (AnyResultReady(new SpeechNode[] {name, help}))
            ct.Generate(null);   // Only speak the control type if we have a name/helptext.
        // The control-type node is returned either way; whether it carries speech depends on the
        // Generate call above.
        return Task.FromResult(new SpeechNode[] {name, help, ct});
    }
}
