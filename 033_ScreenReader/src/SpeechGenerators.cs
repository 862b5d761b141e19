/*
 * Holds the single shared generator instances from which every speech watcher creates its lazy
 * nodes, plus the Generators array listing them. Each instance pairs a UI Automation property or
 * pattern with a converter that turns the value into speech. A change here affects every watcher
 * that uses that instance.
 */
using System.Speech.Synthesis;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;
using UIA = Interop.UIAutomationClient;

internal static class SpeechGenerators
{
	/// <summary>
	/// The boolean IsPassword property is turned into speech by the IsPassword description handler.
	/// </summary>
	public static readonly PropertySpeechGenerator<bool> IsPasswordProperty = new PropertySpeechGenerator<bool>(new PropertySpeechGenerator<bool>.PropertyGeneratorSettings(PropertyIds.IsPassword, new ElementHandler<bool>(AccessibilityDescriptions.IsPassword)));

	/// <summary>
	/// A null converter is passed for the name; HelpText, FullDescription and LocalizedControlType
	/// are configured the same way.
	/// </summary>
	public static readonly PropertySpeechGenerator<string> NameProperty = new PropertySpeechGenerator<string>(new PropertySpeechGenerator<string>.PropertyGeneratorSettings(PropertyIds.Name, null));

	public static readonly PropertySpeechGenerator<string> HelpTextProperty = new PropertySpeechGenerator<string>(new PropertySpeechGenerator<string>.PropertyGeneratorSettings(PropertyIds.HelpText, null));

	public static readonly PropertySpeechGenerator<string> FullDescriptionProperty = new PropertySpeechGenerator<string>(new PropertySpeechGenerator<string>.PropertyGeneratorSettings(PropertyIds.FullDescription, null));

	/// <summary>
	/// The value pattern is gated by its availability property, reads Value_Value, and always
	/// prefers the current value.
	/// </summary>
	public static readonly ValuePatternGenerator ValuePattern = new ValuePatternGenerator(new PatternGenerator<object>.GeneratorSettings(PatternIds.Value, PropertyIds.IsValuePatternAvailable, PropertyIds.Value_Value, null)
	{
		PreferCurrentValue = SpeechGenerator.CurrentValuePreference.Always
	});

	/// <summary>
	/// Reads the element's text in word units through the element's own automation object. With
	/// IsTranslatable false and no culture setting, it speaks in the element's culture.
	/// </summary>
	public static readonly PatternSpeechGenerator<UIA.IUIAutomationTextPattern> TextPattern = new PatternSpeechGenerator<UIA.IUIAutomationTextPattern>(new PatternSpeechGenerator<UIA.IUIAutomationTextPattern>.GeneratorSettings(PatternIds.Text, PropertyIds.IsTextPatternAvailable, (x, y) => (SpeechRequest)TextRangeExtractor.Extract(x, UIA.TextUnit.TextUnit_Word, y.Automation)));

	/// <summary>
	/// Min/max information is spoken only when the RangeValue pattern is reported as available.
	/// </summary>
	public static readonly PatternSpeechGenerator<UIA.IUIAutomationRangeValuePattern> RangeValuePattern = new PatternSpeechGenerator<UIA.IUIAutomationRangeValuePattern>(new PatternSpeechGenerator<UIA.IUIAutomationRangeValuePattern>.GeneratorSettings(PatternIds.RangeValue, PropertyIds.IsRangeValuePatternAvailable, AccessibilityDescriptions.MinimumMaximum));

	/// <summary>
	/// The selection state comes from SelectionItem_IsSelected and always uses the current value,
	/// so a freshly toggled selection is spoken correctly.
	/// </summary>
	public static readonly PatternGenerator<bool> SelectionItemPattern = new PatternGenerator<bool>(new PatternGenerator<bool>.GeneratorSettings(PatternIds.SelectionItem, PropertyIds.IsSelectionItemPatternAvailable, PropertyIds.SelectionItem_IsSelected, AccessibilityDescriptions.SelectionState)
	{
		PreferCurrentValue = SpeechGenerator.CurrentValuePreference.Always
	});

	public static readonly PatternGenerator<UIA.ToggleState> TogglePattern = new PatternGenerator<UIA.ToggleState>(new PatternGenerator<UIA.ToggleState>.GeneratorSettings(PatternIds.Toggle, PropertyIds.IsTogglePatternAvailable, PropertyIds.Toggle_ToggleState, AccessibilityDescriptions.ToggleState)
	{
		PreferCurrentValue = SpeechGenerator.CurrentValuePreference.Always
	});

	/// <summary>
	/// The LocalizedLandmarkType property is also requested so the description handler can read it.
	/// </summary>
	public static readonly PropertySpeechGenerator<LandmarkType> LandmarkTypeProperty = new PropertySpeechGenerator<LandmarkType>(new PropertySpeechGenerator<LandmarkType>.PropertyGeneratorSettings(PropertyIds.LandmarkType, new ElementHandler<LandmarkType>(AccessibilityDescriptions.LandmarkType))
	{
		AdditionalPropertyIds = new[] { PropertyIds.LocalizedLandmarkType }
	});

	/// <summary>
	/// Never prefers the current value, unlike the pattern generators above, and also fetches
	/// LocalizedControlType for the description.
	/// </summary>
	public static readonly PropertySpeechGenerator<ControlTypes> ControlTypesProperty = new PropertySpeechGenerator<ControlTypes>(new PropertySpeechGenerator<ControlTypes>.PropertyGeneratorSettings(PropertyIds.ControlType, new ElementHandler<ControlTypes>(AccessibilityDescriptions.ControlType))
	{
		PreferCurrentValue = SpeechGenerator.CurrentValuePreference.Never,
		AdditionalPropertyIds = new[] { PropertyIds.LocalizedControlType },
	});

	public static readonly PropertySpeechGenerator<string> LocalizedControlTypesProperty = new PropertySpeechGenerator<string>(new PropertySpeechGenerator<string>.PropertyGeneratorSettings(PropertyIds.LocalizedControlType, null));

	/// <summary>
	/// Passing -1 to GetText asks UI Automation for the range's whole text, and a null range yields
	/// no text. This generator has no availability property, so only a null pattern stops it.
	/// </summary>
	public static readonly PatternSpeechGenerator<UIA.IUIAutomationTextChildPattern> TextChildPattern = new PatternSpeechGenerator<UIA.IUIAutomationTextChildPattern>(new PatternSpeechGenerator<UIA.IUIAutomationTextChildPattern>.GeneratorSettings(PatternIds.TextChild, (x, y) => (SpeechRequest)(x.TextRange?.GetText(-1))) { SpeakWithElementCulture = true, IsTranslatable = false });

	/// <summary>
	/// Lists all thirteen static generators. Because static fields initialize in textual order,
	/// this array must stay after them; moved above, it would hold nulls.
	/// </summary>
	public static readonly SpeechGenerator[] Generators = new SpeechGenerator[]
	{
		TextPattern,
		NameProperty,
		FullDescriptionProperty,
		ValuePattern,
		SelectionItemPattern,
		TogglePattern,
		LandmarkTypeProperty,
		ControlTypesProperty,
		TextChildPattern,
		HelpTextProperty,
		RangeValuePattern,
		IsPasswordProperty,
		LocalizedControlTypesProperty,
	};
}
