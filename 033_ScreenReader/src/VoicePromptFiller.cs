/*
 * Switches the prompt to a voice for the command's language before later text is appended. If the
 * speaker forces a culture override, the command does nothing. Otherwise it resolves a culture and
 * then a voice. It closes any voice element it opened earlier and starts a new one. That voice is
 * chosen by the found voice, or by culture alone when no voice matches.
 */
using System;
using System.Globalization;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeakCommands;

internal sealed class VoicePromptFiller : PromptFiller
{
    private readonly string _language;

    internal VoicePromptFiller(SpeakCommand speakCommand)
    {
        _language = speakCommand.Language;
    }

    public string Language => _language;

    public Task FillPromptBuilderAsync(BookmarkedPrompt context)
    {
        if (context.Speaker.ForceCultureOverride != null) { return Task.CompletedTask; }

        var culture = GetCulture(context.PromptBuilder.Culture);
        var voice = context.Speaker.SearchVoice(culture);
        // The culture is recorded even when the voice stays the same, so later substitution uses
        // the new language.
        context.Culture = culture;
        if (Equals(voice, context.VoiceInfo))
        {
            return Task.CompletedTask;
        }

        context.VoiceInfo = voice;
        // Voice elements must not be left open, so the previous one is ended before another
        // starts.
        if (context.HasChangedVoice)
        {
            context.PromptBuilder.EndVoice();
        }

        context.HasChangedVoice = true;
        if (voice == null)
        {
            context.PromptBuilder.StartVoice(culture);
        }
        else
        {
            context.PromptBuilder.StartVoice(voice);
        }

        return Task.CompletedTask;
    }

    private CultureInfo GetCulture(CultureInfo currentCulture)
    {
        // An empty language, or one matching this string-table entry, keeps the prompt's current
        // culture.
        if (string.IsNullOrEmpty(Language) ||
            Language.Equals(SpeechStringTable.GetString(1245147047), StringComparison.InvariantCultureIgnoreCase))
        {
            return currentCulture;
        }
        try
        {
            var culture = CultureInfo.GetCultureInfo(Language);

            // A language whose two-letter code equals the invariant culture's is treated as
            // unspecified.
            return CultureInfo.InvariantCulture.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName
                ? currentCulture
                : culture;
        }
        catch
        {
            return currentCulture;
        }
    }
}
