/*
 * Turns one speak command into prompt text. When the command carries a text-range extraction, each
 * unit is spoken in turn; otherwise the command's plain text is used. Plain text goes either
 * through phrase substitution, which can be post-processed by a callback, or through the speaker's
 * map substitution for the current culture. Text is appended with the command's say-as hint, and
 * multi-unit ranges are bracketed by bounds bookmarks.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;

internal sealed class SpokenText : PromptFiller
{
    private readonly string _text;
    private readonly SayAs _sayAs = SayAs.Text;
    private readonly TextRangeExtraction _rangeExtraction;
    private readonly bool _mustTranslate;
    private Func<string, string>? _onPostTranslation;

    internal SpokenText(SpeakCommand speakCommand)
    {
        _text = speakCommand.Text;
        _mustTranslate = speakCommand.MustTranslate;
        _rangeExtraction = speakCommand.GetTextExtraction();
        OnPostTranslation = speakCommand.OnPostTranslation;
        _sayAs = speakCommand.SayAs;
    }

    public string? Text => _text;

    public bool MustTranslate => _mustTranslate;

    public TextRangeExtraction? TextRangeExtraction => _rangeExtraction;
    public SayAs SayAs => _sayAs;

    public Func<string, string>? OnPostTranslation
    {
        get => _onPostTranslation;
        set => _onPostTranslation = value;
    }

    public async Task FillPromptBuilderAsync(BookmarkedPrompt context)
    {
        // A range extraction takes precedence over plain text, and when both are null nothing is
        // appended.
        if (_rangeExtraction != null || _text != null)
        {
            if (_rangeExtraction != null)
            {
                FillPromptBuilderTextRange(context);
            }
            else
            {
                var text = await GetTextAsync(context);
                context.PromptBuilder.AppendTextWithHint(text, SayAs);
            }
        }
    }

    private void FillPromptBuilderTextRange(BookmarkedPrompt context)
    {
        // Bounds bookmarks are only needed to tell units apart, so a single unit is appended
        // without any.
        var useBoundsBookmark = _rangeExtraction.Units.Count > 1;
        string? lastSpoken = null;
        for (int i = 0; i < _rangeExtraction.Units.Count; ++i)

        {
            var extractionUnit = _rangeExtraction.Units[i];
            var extractedText = CreateFullText(context, i, lastSpoken, extractionUnit);
            // The next unit borrows the last character of this substituted output, not of the raw
            // unit text.
            lastSpoken = extractedText;
            if (useBoundsBookmark)
            {
                context.AddTextRangeBoundsBookmark(new TextRangeBounds(extractionUnit), null);
            }
            context.PromptBuilder.AppendTextWithHint(extractedText, SayAs);
        }
        if (useBoundsBookmark)
        {
            // A final null bookmark closes the bounds of the last unit.
            context.AddTextRangeBoundsBookmark(null, null);
        }
    }

    /// <summary>
    /// Pads the unit with one neighbouring character on each side so substitution can see across
    /// unit boundaries. The pads are passed as offsets bounding the unit's own text. Example:
    /// previous output "ab", unit "cd", next unit "ef" gives "bcde", pad0 1 and pad1 3.
    /// </summary>
    private string CreateFullText(BookmarkedPrompt context, int i, string? lastSpoken, TextRangeExtractionUnit extractionUnit)
    {
        // This is null only for the first unit, because lastSpoken is still null then.
        var previousChar = lastSpoken?.LastOrDefault();
        // The last unit has no next unit, so it gets no trailing pad.
        var nextChar = i < _rangeExtraction!.Units.Count - 1
            ? _rangeExtraction.Units[i + 1].Text?.FirstOrDefault()
            : null;
        var thisText = extractionUnit.Text;
        if (previousChar != null)
        {
            thisText = previousChar + thisText;
        }
        if (nextChar != null)
        {
            thisText += nextChar;
        }

        var pad0 = previousChar == null ? 0 : 1;
        var pad1 = thisText.Length - (nextChar == null ? 0 : 1);

        return context.Speaker.SubstituteMap(thisText, context.Culture.TwoLetterISOLanguageName, default,
            pad0, pad1);
    }

    private async Task<string> GetTextAsync(BookmarkedPrompt context)
    {
        // The post-translation callback is applied only on the phrase-substitution path, never to
        // map-substituted text.
        if (_mustTranslate)
        {
            var translation = await context.Speaker.SubstitutePhrasesAsync(_text!, context.CancellationToken);
            return _onPostTranslation != null ? _onPostTranslation(translation) : translation;
        }
        else
        {
            return context.Speaker.SubstituteMap(
                _text!, context.Culture.TwoLetterISOLanguageName, context.CancellationToken);
        }
    }
}
