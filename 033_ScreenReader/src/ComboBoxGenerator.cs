/*
 * Speaks combo boxes. It reacts to changes in name, help text, selection item and value, and
 * builds lazy speech nodes for those four plus the control type. It generates all of them
 * synchronously and returns them as an already completed task.
 */
using System.Threading.Tasks;
using GarmeVan.UIAutomation;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation.Enums;

sealed class ComboBoxGenerator : ControlTypeWatcher
{
    /// <summary>
    /// The control-type id is not in this list, although the control type is spoken.
    /// </summary>
    readonly PropertyIds[] watchableProperties = new[]{SpeechGenerators.NameProperty.PropertyId, SpeechGenerators.HelpTextProperty.PropertyId, SpeechGenerators.SelectionItemPattern.PropertyId, SpeechGenerators.ValuePattern.PropertyId};
    public ComboBoxGenerator() : base(ControlTypes.ComboBox){}
    public override PropertyIds[] WatchableProperties => watchableProperties;

    protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings controlTypeSettings, SpeechGenerator.Settings settings)
    {
        var name = SpeechGenerators.NameProperty.Lazy(settings);
        var ct   = SpeechGenerators.ControlTypesProperty.Lazy(settings);
        var help = SpeechGenerators.HelpTextProperty.Lazy(settings);
        var sel  = SpeechGenerators.SelectionItemPattern.Lazy(settings);
        var val  = SpeechGenerators.ValuePattern.Lazy(settings);
        name.Generate(null);
        ct.Generate(null);
        help.Generate(null);
        sel.Generate(null);
        val.Generate(null);
        // The control type is generated second but placed last, so it is read after the name,
        // help, selection and value.
        return Task.FromResult(new SpeechNode[] { name, help, sel, val, ct });
    }
}
