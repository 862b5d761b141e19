/*
 * Maps each UI Automation control type to one speech generator instance, which is created once and
 * shared. Get(element) reads the element's ControlType property value and passes it to
 * Get(ControlTypes). The switch there returns the field whose name matches the control type.
 * Custom and any unlisted enum value both fall to the Custom generator. Every field is returned by
 * exactly one case. Each field type must therefore convert to ControlTypeWatcher for the switch to
 * compile. The fields are public, so callers can also use a generator directly without going
 * through Get.
 */
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;

static class ControlRoleRegistry
{
    /// <summary>
    /// Static readonly fields are created during type initialization and never replaced, so every
    /// element of a control type shares the same instance.
    /// </summary>
    public static readonly HelpTextSpeechType Button = new HelpTextSpeechType();
    public static readonly SelectionItemSpeechType Calendar = new SelectionItemSpeechType();
    public static readonly ToggleSpeechType CheckBox = new ToggleSpeechType();
    public static readonly ComboBoxGenerator ComboBox = new ComboBoxGenerator();
    public static readonly EditFieldSpeechType Edit = new EditFieldSpeechType();
    public static readonly HyperlinkGenerator Hyperlink = new HyperlinkGenerator();
    public static readonly HelpTextControlSpeechType Image = new HelpTextControlSpeechType();
    /// <summary>
    /// ListItem holds a MultiLazyAsyncGenerator and List holds a FullSpeechControlTypeGenerator;
    /// each field name matches a ControlTypes member, not its generator type.
    /// </summary>
    public static readonly MultiLazyAsyncGenerator ListItem = new MultiLazyAsyncGenerator();
    public static readonly FullSpeechControlTypeGenerator List = new FullSpeechControlTypeGenerator();
    public static readonly NameGatedGenerator Menu = new NameGatedGenerator();
    public static readonly NameGatedControlTypeGenerator MenuBar = new NameGatedControlTypeGenerator();
    public static readonly NameSelectionSpeechGenerator MenuItem = new NameSelectionSpeechGenerator();
    public static readonly NameValueAndControlTypesGenerator ProgressBar = new NameValueAndControlTypesGenerator();
    public static readonly SelectionItemListSpeechType RadioButton = new SelectionItemListSpeechType();
    public static readonly ControlTypesGenerator ScrollBar = new ControlTypesGenerator();
    public static readonly ValuePatternSpeechType Slider = new ValuePatternSpeechType();
    public static readonly NameValueRangeSpeechGenerator Spinner = new NameValueRangeSpeechGenerator();
    public static readonly StatusBarGenerator StatusBar = new StatusBarGenerator();
    public static readonly NameControlTypesGenerator Tab = new NameControlTypesGenerator();
    public static readonly SelectionItemSettingsGenerator TabItem = new SelectionItemSettingsGenerator();
    /// <summary>
    /// The Text control type is served by this TimerRoleSpeechGenerator instance, not by a type
    /// named after text.
    /// </summary>
    public static readonly TimerRoleSpeechGenerator Text = new TimerRoleSpeechGenerator();
    public static readonly NameSpeechType ToolBar = new NameSpeechType();
    public static readonly NameTypeSpeechGenerator ToolTip = new NameTypeSpeechGenerator();
    public static readonly NameTypeSpeechGeneratorPlain Tree = new NameTypeSpeechGeneratorPlain();
    public static readonly NameControlSpeechGenerator TreeItem = new NameControlSpeechGenerator();
    /// <summary>
    /// Custom is also the result for every control type the switch does not list.
    /// </summary>
    public static readonly DescriptionSpeechType Custom = new DescriptionSpeechType();
    /// <summary>
    /// The Group control type gets this LandmarkSpeechType instance.
    /// </summary>
    public static readonly LandmarkSpeechType Group = new LandmarkSpeechType();
    public static readonly EmptyControlTypeGenerator Thumb = new EmptyControlTypeGenerator();
    public static readonly SelectionItemConditionalGenerator DataGrid = new SelectionItemConditionalGenerator();
    public static readonly NameValueSpeechGenerator DataItem = new NameValueSpeechGenerator();
    public static readonly NameAndTextControlTypeGenerator Document = new NameAndTextControlTypeGenerator();
    public static readonly HelpTextGenerator SplitButton = new HelpTextGenerator();
    public static readonly NameAndControlTypesGenerator Window = new NameAndControlTypesGenerator();
    public static readonly NameHelpTextSpeechGenerator Pane = new NameHelpTextSpeechGenerator();
    public static readonly NameTypeSpeechGeneratorBasic Header = new NameTypeSpeechGeneratorBasic();
    public static readonly NameTypeSpeechGeneratorAlt HeaderItem = new NameTypeSpeechGeneratorAlt();
    public static readonly NameAndHelpTextGenerator Table = new NameAndHelpTextGenerator();
    public static readonly EmptySettingsGenerator TitleBar = new EmptySettingsGenerator();
    public static readonly EmptyListGenerator Separator = new EmptyListGenerator();
    public static readonly NameAndControlTypesSettingsGenerator SemanticZoom = new NameAndControlTypesSettingsGenerator();
    public static readonly EmptyControlTypesGenerator AppBar = new EmptyControlTypesGenerator();

    public static ControlTypeWatcher Get(UIAutomationElement element)
    {
        // A null element yields null instead of throwing, so callers must handle a missing
        // generator.
        if (element == null) return null;

        // Uses the property's Value, not the CachedValue that AccessibilityDescriptions reads for
        // localized types.
        return Get(element.Properties.ControlType.Value);
    }

    public static ControlTypeWatcher Get(ControlTypes controlType)
    {
        // Each case returns the shared field of the same name, e.g. ControlTypes.Slider returns
        // the Slider field, a ValuePatternSpeechType.
        switch (controlType)
        {
            case ControlTypes.Button:
                return Button;
            case ControlTypes.Calendar:
                return Calendar;
            case ControlTypes.CheckBox:
                return CheckBox;
            case ControlTypes.ComboBox:
                return ComboBox;
            case ControlTypes.Edit:
                return Edit;
            case ControlTypes.Hyperlink:
                return Hyperlink;
            case ControlTypes.Image:
                return Image;
            case ControlTypes.ListItem:
                return ListItem;
            case ControlTypes.List:
                return List;
            case ControlTypes.Menu:
                return Menu;
            case ControlTypes.MenuBar:
                return MenuBar;
            case ControlTypes.MenuItem:
                return MenuItem;
            case ControlTypes.ProgressBar:
                return ProgressBar;
            case ControlTypes.RadioButton:
                return RadioButton;
            case ControlTypes.ScrollBar:
                return ScrollBar;
            case ControlTypes.Slider:
                return Slider;
            case ControlTypes.Spinner:
                return Spinner;
            case ControlTypes.StatusBar:
                return StatusBar;
            case ControlTypes.Tab:
                return Tab;
            case ControlTypes.TabItem:
                return TabItem;
            // AccessibilityDescriptions.ControlType says nothing for ControlTypes.Text, but Text
            // elements still get this generator.
            case ControlTypes.Text:
                return Text;
            case ControlTypes.ToolBar:
                return ToolBar;
            case ControlTypes.ToolTip:
                return ToolTip;
            case ControlTypes.Tree:
                return Tree;
            case ControlTypes.TreeItem:
                return TreeItem;
            case ControlTypes.Group:
                return Group;
            case ControlTypes.Thumb:
                return Thumb;
            case ControlTypes.DataGrid:
                return DataGrid;
            case ControlTypes.DataItem:
                return DataItem;
            case ControlTypes.Document:
                return Document;
            case ControlTypes.SplitButton:
                return SplitButton;
            case ControlTypes.Window:
                return Window;
            case ControlTypes.Pane:
                return Pane;
            case ControlTypes.Header:
                return Header;
            case ControlTypes.HeaderItem:
                return HeaderItem;
            case ControlTypes.Table:
                return Table;
            case ControlTypes.TitleBar:
                return TitleBar;
            case ControlTypes.Separator:
                return Separator;
            case ControlTypes.SemanticZoom:
                return SemanticZoom;
            case ControlTypes.AppBar:
                return AppBar;
            // Default sits together with the Custom case, so an unknown value such as a newly
            // added enum member returns the Custom generator, not null.
            default:
            case ControlTypes.Custom:
                return Custom;
        }
    }
}
