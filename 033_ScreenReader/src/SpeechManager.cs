using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using GarmeVan.ScreenReader;
using GarmeVan.ScreenReader.CLDR;
using GarmeVan.ScreenReader.Highlight;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;

/// <summary>
/// Turns speak commands into prompts (texts translated through the host, text replacements, emoji names,
/// voices per language) and speaks them with a System.Speech synthesizer.
/// </summary>
internal sealed class SpeechManager : IDisposable
{
    private static readonly Regex LocalizedPhrase = new Regex(@"\$localize_(\w+)");

    private readonly TranslationCache _translations;
    private readonly GarmeVan.ScreenReader.ScreenReader _screenReader;
    private readonly Annotations _annotations;
    private readonly object _lock = new object();
    private readonly Dictionary<Prompt, (BookmarkedPrompt Prompt, TaskCompletionSource<bool> Done)> _speaking = new Dictionary<Prompt, (BookmarkedPrompt, TaskCompletionSource<bool>)>();
    private SpeechSynthesizer? _synthesizer;

    public SpeechManager(string assetsDirectoryPath, TranslationCache translations, GarmeVan.ScreenReader.ScreenReader screenReader)
    {
        AssetsDirectoryPath = assetsDirectoryPath;
        _translations = translations;
        _screenReader = screenReader;
        _annotations = new Annotations(assetsDirectoryPath);
    }

    public event SpeechStartedEvent? SpeechStarted;
    public event SpeechCompletedEvent? SpeechCompleted;
    public event SpeechUnitBoundsChangedEvent? SpeechUnitBoundsChanged;

    public string AssetsDirectoryPath { get; }
    public bool AllowSpeech { get; set; } = true;
    public CultureInfo? DefaultCulture { get; set; }
    public CultureInfo? ForceCultureOverride { get; set; }
    public SpeakSpeed SpeakSpeed { get; set; } = SpeakSpeed.Normal;
    public float SpeakPitch { get; set; }
    public TextReplacement[] TextReplacements { get; set; } = Array.Empty<TextReplacement>();

    public bool IsSpeaking
    {
        get
        {
            lock (_lock)
                return _speaking.Count > 0;
        }
    }

    public void Start()
    {
        lock (_lock)
        {
            if (_synthesizer != null)
                return;

            var synthesizer = new SpeechSynthesizer();
            try { synthesizer.InjectOneCoreVoices(false); } catch (NotSupportedException) { }
            synthesizer.SetOutputToDefaultAudioDevice();
            synthesizer.SpeakStarted += (_, _) => SpeechStarted?.Invoke();
            synthesizer.BookmarkReached += OnBookmarkReached;
            synthesizer.SpeakCompleted += OnSpeakCompleted;
            _synthesizer = synthesizer;
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            StopSpeech();
            _synthesizer?.Dispose();
            _synthesizer = null;
        }
    }

    public void StopSpeech()
    {
        lock (_lock)
            _synthesizer?.SpeakAsyncCancelAll();
    }

    public void Dispose() => Stop();

    public VoiceInfo? SearchVoice(CultureInfo culture)
    {
        SpeechSynthesizer? synthesizer;
        lock (_lock)
            synthesizer = _synthesizer;
        if (synthesizer == null || culture == null)
            return null;

        var voices = synthesizer.GetInstalledVoices()
            .Where(v => v.Enabled)
            .Select(v => v.VoiceInfo)
            .Where(v => v.Culture.Equals(culture) || v.Culture.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName)
            .OrderByDescending(v => v.Culture.Equals(culture))
            .ToArray();
        var gender = _screenReader.VoiceGenderPreference;
        return voices.FirstOrDefault(v => gender == VoiceGender.NotSet || v.Gender == gender) ?? voices.FirstOrDefault();
    }

    public async Task SpeakAsync(SpeakCommand[] commands, BaseSpeakSettings? settings, CancellationToken cancellationToken)
    {
        if (!AllowSpeech || commands == null || commands.Length == 0)
            return;

        if (settings?.Append != true)
            StopSpeech();

        var bookmarkedPrompt = await BuildPromptAsync(commands, cancellationToken).ConfigureAwait(false);
        var prompt = new Prompt(bookmarkedPrompt.PromptBuilder);
        bookmarkedPrompt.Prompt = prompt;
        var done = new TaskCompletionSource<bool>();

        lock (_lock)
        {
            if (_synthesizer == null)
            {
                bookmarkedPrompt.Dispose();
                return;
            }

            _speaking[prompt] = (bookmarkedPrompt, done);
            _synthesizer.Rate = SpeakSpeed == SpeakSpeed.Slow ? -3 : SpeakSpeed == SpeakSpeed.Fast ? 3 : 0;
            _synthesizer.SpeakAsync(prompt);
        }

        using (cancellationToken.Register(() => { lock (_lock) _synthesizer?.SpeakAsyncCancel(prompt); }))
            await done.Task.ConfigureAwait(false);
    }

    public async Task<PromptBuilder> GetPromptBuilderAsync(SpeakCommand[] commands, CancellationToken cancellationToken)
    {
        return (await BuildPromptAsync(commands, cancellationToken).ConfigureAwait(false)).PromptBuilder;
    }

    private async Task<BookmarkedPrompt> BuildPromptAsync(SpeakCommand[] commands, CancellationToken cancellationToken)
    {
        var culture = ForceCultureOverride ?? DefaultCulture ?? CultureInfo.CurrentUICulture;
        var prompt = new BookmarkedPrompt
        {
            CancellationToken = cancellationToken,
            Speaker = this,
            PromptBuilder = new PromptBuilder(culture),
            Culture = culture,
        };

        var voice = SearchVoice(culture);
        if (voice != null)
        {
            prompt.PromptBuilder.StartVoice(voice);
            prompt.VoiceInfo = voice;
            prompt.HasChangedVoice = true;
        }

        foreach (var command in commands)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var filler = command.Type == SpeakCommandType.Pause && _screenReader.PlaySoundInsteadOfPause
                ? SpeakCommand.CreatePlayAudioFile(null).CreateAction()
                : command.CreateAction();
            await filler.FillPromptBuilderAsync(prompt).ConfigureAwait(false);
        }

        if (prompt.HasChangedVoice)
            prompt.PromptBuilder.EndVoice();

        return prompt;
    }

    /// <summary>
    /// Names the emoji in text[start, end) for the language and applies the text replacements; the characters
    /// around that range only decide whether a symbol stands alone.
    /// </summary>
    public string SubstituteMap(string text, string twoLetterLanguage, CancellationToken cancellationToken, int start = 0, int end = -1)
    {
        if (text == null)
            return string.Empty;

        if (end < 0)
            end = text.Length;

        var result = _annotations.ReplaceSymbols(text, twoLetterLanguage ?? string.Empty, start, end);
        foreach (var replacement in TextReplacements)
            result = replacement.Regex.Replace(result, replacement.Replacement ?? string.Empty);

        return result;
    }

    /// <summary>
    /// Replaces each "$localize_id" phrase by the text the host translates it to (the id where it gives none).
    /// </summary>
    public async Task<string> SubstitutePhrasesAsync(string text, CancellationToken cancellationToken)
    {
        var matches = LocalizedPhrase.Matches(text).Cast<Match>().ToArray();
        var result = text;
        foreach (var match in matches.Reverse())
        {
            var id = match.Groups[1].Value;
            var translation = await _translations.GetStringAsync(id, cancellationToken).ConfigureAwait(false) ?? id;
            result = result.Substring(0, match.Index) + translation + result.Substring(match.Index + match.Length);
        }

        var culture = ForceCultureOverride ?? DefaultCulture ?? CultureInfo.CurrentUICulture;
        return SubstituteMap(result, culture.TwoLetterISOLanguageName, cancellationToken);
    }

    private void OnBookmarkReached(object sender, BookmarkReachedEventArgs e)
    {
        BookmarkedPrompt? prompt;
        lock (_lock)
            prompt = _speaking.TryGetValue(e.Prompt, out var entry) ? entry.Prompt : null;

        if (prompt == null || !prompt.MetaDataByBookmark.TryGetValue(e.Bookmark, out var metaData))
            return;

        switch (metaData)
        {
            case TextRangeBounds bounds:
                SpeechUnitBoundsChanged?.Invoke(ReferenceEquals(bounds, TextRangeBounds.Empty) ? null : bounds);
                break;
            case Action action:
                action();
                break;
            case Action<string> action:
                action(e.Bookmark);
                break;
            case Action<GarmeVan.ScreenReader.ScreenReader> action:
                action(_screenReader);
                break;
            case Action<SpeechManager> action:
                action(this);
                break;
        }
    }

    private void OnSpeakCompleted(object sender, SpeakCompletedEventArgs e)
    {
        (BookmarkedPrompt Prompt, TaskCompletionSource<bool> Done) entry;
        bool idle;
        lock (_lock)
        {
            if (!_speaking.TryGetValue(e.Prompt, out entry))
                return;
            _speaking.Remove(e.Prompt);
            idle = _speaking.Count == 0;
        }

        entry.Prompt.Dispose();
        entry.Done.TrySetResult(!e.Cancelled);
        if (idle)
            SpeechCompleted?.Invoke();
    }
}
