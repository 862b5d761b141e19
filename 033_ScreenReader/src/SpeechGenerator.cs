/*
 * Base for generators that turn a UI Automation element into speak commands. Subclasses implement
 * Generate, and Lazy wraps a generator in a SpeechNode that runs it later, possibly with
 * replacement settings. The per-generator GeneratorSettings choose extra properties and patterns
 * to request and whether pauses are emitted. The text and range builders wrap spoken content in
 * optional pauses and a language switch, and Result drops the null slots they leave.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;
using GarmeVan.ScreenReader;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;

internal abstract class SpeechGenerator
{
    /// <summary>
    /// Fixed at construction; the builders read EmitPause from it, and NeededPatterns and
    /// NeededProperties read its arrays.
    /// </summary>
    private readonly GeneratorSettings speechGeneratorSettings;

    public class GeneratorSettings
    {
        /// <summary>
        /// Both arrays default to empty, so NeededProperties and NeededPatterns return an empty
        /// array unless a caller assigns otherwise.
        /// </summary>
        public PropertyIds[] AdditionalPropertyIds = Array.Empty<PropertyIds>();
        public PatternIds[] AdditionalPatternIds = Array.Empty<PatternIds>();

        /// <summary>
        /// When true, each builder puts a pause of .25, as passed to CreatePause, before and after
        /// the spoken text.
        /// </summary>
        public bool EmitPause = true;
    }

    public SpeechGenerator(GeneratorSettings usedInformation) =>
        speechGeneratorSettings = usedInformation;

    public virtual PatternIds[] NeededPatterns =>
        speechGeneratorSettings.AdditionalPatternIds;

    public virtual PropertyIds[] NeededProperties =>
        speechGeneratorSettings.AdditionalPropertyIds;

    public abstract Result Generate(Settings settings);

    public sealed class Result
    {
        /// <summary>
        /// A shared instance with a null Generator and no commands, returned for blank text or a
        /// null extraction.
        /// </summary>
        public static readonly Result Empty = new Result(null, Array.Empty<SpeakCommand>());

        public bool HasCommands => Commands.Length > 0;

        private readonly SpeakCommand[] commands;

        public SpeakCommand[] Commands => commands;

        private readonly SpeechGenerator generator;

        public SpeechGenerator Generator => generator;

        public Result(SpeechGenerator generator, params SpeakCommand[] commands)
        {
            this.generator = generator;

            // Null entries are removed here, which is how the builders omit pauses: they pass null
            // for those slots when EmitPause is false.
            this.commands = commands.Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Compares only SayText commands, pairwise in order using Equals, so pauses and language
        /// commands are ignored. For example, [pause, language, say A, pause] equals [language, say
        /// A].
        /// </summary>
        public bool EqualTextCommands(Result other)
        {
            var textCommands = Commands.Where(x => x.Type == SpeakCommandType.SayText).ToArray();
            var otherTextCommands = other.Commands.Where(x => x.Type == SpeakCommandType.SayText).ToArray();

            if (textCommands.Length != otherTextCommands.Length)
            {
                return false;
            }

            for (var i = 0; i < textCommands.Length; i++)
            {
                if (!textCommands[i].Equals(otherTextCommands[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public enum CurrentValuePreference
    {
        Never,
        WhenForced,
        Always,
    }

    protected Result BuildTextResult(string text, System.Globalization.CultureInfo elementCulture, bool isTranslationPossible,
        SayAs sayAs, Func<string, string> postTranslation) =>
        BuildTextResult(this, text, elementCulture, isTranslationPossible, sayAs, postTranslation);
    /// <summary>
    /// Blank or whitespace text yields Result.Empty, so no pause or language switch is emitted
    /// either. With EmitPause on, the result is pause, set language, say, pause, which is four
    /// commands; with it off, it is two.
    /// </summary>
    internal static Result BuildTextResult(SpeechGenerator speechGenerator, string text, System.Globalization.CultureInfo elementCulture,
        bool isTranslationPossible, SayAs sayAs, Func<string, string> postTranslation)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Result.Empty;
        }

        return new Result(speechGenerator,
            speechGenerator.speechGeneratorSettings.EmitPause ? SpeakCommand.CreatePause(.25f) : null,
            SpeakCommand.CreateSetLanguage(elementCulture),
            isTranslationPossible
                ? SpeakCommand.CreateTranslatedSayText(text, sayAs, postTranslation)
                : SpeakCommand.CreateSayText(text, sayAs),
            speechGenerator.speechGeneratorSettings.EmitPause ? SpeakCommand.CreatePause(.25f) : null);
    }

    /// <summary>
    /// Same output as the static overload with this instance passed in. The static form serves
    /// callers that hold a generator but are not inside one.
    /// </summary>
    protected Result BuildRangeResult(TextRangeExtraction textRangeExtraction,
        System.Globalization.CultureInfo elementCulture, bool isTranslationPossible, SayAs sayAs)
    {
        if (textRangeExtraction == null)
        {
            return Result.Empty;
        }

        return new Result(this,
            speechGeneratorSettings.EmitPause ? SpeakCommand.CreatePause(.25f) : null,
            SpeakCommand.CreateSetLanguage(elementCulture),
            isTranslationPossible
                ? SpeakCommand.CreateTranslatedSayTextFromExtraction(textRangeExtraction, sayAs)
                : SpeakCommand.CreateSayTextFromExtraction(textRangeExtraction, sayAs),
            speechGeneratorSettings.EmitPause ? SpeakCommand.CreatePause(.25f) : null);
    }
    internal static Result BuildRangeResult(SpeechGenerator speechGen, TextRangeExtraction textRangeExtraction,
        System.Globalization.CultureInfo elementCulture, bool isTranslationPossible, SayAs sayAs)
    {
        if (textRangeExtraction == null)
        {
            return Result.Empty;
        }

        return new Result(speechGen,
            speechGen.speechGeneratorSettings.EmitPause ? SpeakCommand.CreatePause(.25f) : null,
            SpeakCommand.CreateSetLanguage(elementCulture),
            isTranslationPossible
                ? SpeakCommand.CreateTranslatedSayTextFromExtraction(textRangeExtraction, sayAs)
                : SpeakCommand.CreateSayTextFromExtraction(textRangeExtraction, sayAs),
            speechGen.speechGeneratorSettings.EmitPause ? SpeakCommand.CreatePause(.25f) : null);
    }

    /// <summary>
    /// Defers Generate until the node supplies a settings callback. If that callback returns null,
    /// the settings captured here are used unchanged.
    /// </summary>
    public SpeechNode Lazy(Settings settings)
    {
        return new SpeechNode(this, getSpeechSettings =>
        {
            var usedSettings = getSpeechSettings(settings) ?? settings;

            return Generate(usedSettings);
        });
    }

    public sealed class Settings
    {
        private System.Globalization.CultureInfo elementCulture;
        public System.Globalization.CultureInfo ElementCulture
        {
            get => elementCulture;
            set => elementCulture = value;
        }
        private UIAutomationElement element;

        public UIAutomationElement Element
        {
            get => element;
            set => element = value;
        }

        private readonly IScreenReader screenReader;

        public IScreenReader ScreenReader => screenReader;

        private SayAs? sayAs;

        public SayAs? SayAs
        {
            get => sayAs;
            set => sayAs = value;
        }

        public bool PreferCurrentValue;

        /// <summary>
        /// The culture is read once here. Assigning Element later does not update ElementCulture.
        /// </summary>
        public Settings(UIAutomationElement element, IScreenReader screenReader)
        {
            Element = element;
            ElementCulture = element.GetCulture(true, null);
            this.screenReader = screenReader;
        }

        /// <summary>
        /// A shallow copy: element, screen reader and culture are shared references, but
        /// reassigning a field on the clone leaves the original unchanged.
        /// </summary>
        public Settings Clone()
        {
            return (Settings)this.MemberwiseClone();
        }
    }
}
