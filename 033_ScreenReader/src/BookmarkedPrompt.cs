/*
 * Attaches payloads to a speech prompt by inserting numbered bookmarks and recording each bookmark
 * name's payload in a dictionary. The payloads can be actions, JSON data or text-range bounds.
 * Every public Add method funnels into AddBookmark, which appends to a caller-supplied builder or
 * to the shared PromptBuilder. Dispose releases any payloads that are disposable.
 */
using GarmeVan.UIAutomation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Speech.Synthesis;
using Newtonsoft.Json.Linq;

internal sealed class BookmarkedPrompt : IDisposable
{
    public CancellationToken CancellationToken;
    public SpeechManager Speaker;
    public PromptBuilder PromptBuilder;
    public System.Globalization.CultureInfo Culture;
    public VoiceInfo VoiceInfo;
    public bool HasChangedVoice;
    public Prompt Prompt;

    public Dictionary<string, object> MetaDataByBookmark = new Dictionary<string, object>();

    public void AddActionBookmark(Action action, PromptBuilder promptBuilder = null)
    {
        AddBookmark(action, promptBuilder);
    }

    public void AddActionBookmark(Action<string> action, PromptBuilder promptBuilder = null)
    {
        AddBookmark(action, promptBuilder);
    }

    public void AddActionBookmark(Action<GarmeVan.ScreenReader.ScreenReader> action, PromptBuilder promptBuilder = null)
    {
        AddBookmark(action, promptBuilder);
    }

    public void AddActionBookmark(Action<SpeechManager> action, PromptBuilder promptBuilder = null)
    {
        AddBookmark(action, promptBuilder);
    }

    public void AddDataBookmark(JToken data, PromptBuilder promptBuilder = null)
    {
        AddBookmark(data, promptBuilder);
    }

    public void AddTextRangeBoundsBookmark(TextRangeBounds pt, PromptBuilder promptBuilder = null)
    {
        // A null range is stored as TextRangeBounds.Empty, so this bookmark's payload is never
        // null.
        AddBookmark(pt ?? TextRangeBounds.Empty, promptBuilder);
    }

    /// <summary>
    /// Keys are consecutive counter values per instance ("0", "1", ...). They must stay unique
    /// because Dictionary.Add throws on a duplicate key.
    /// </summary>
    int bookmarkId;
    private string AddBookmark(object metaData, PromptBuilder promptBuilder)
    {
        // Without an explicit builder, PromptBuilder must already be set.
        var builder = promptBuilder ?? PromptBuilder;
        var key = (bookmarkId++).ToString();
        MetaDataByBookmark.Add(key, metaData);
        builder.AppendBookmark(key);
        return key;
    }

    public void Dispose()
    {
        // Only the payloads are disposed; the dictionary itself is not cleared.
        foreach (var metaData in MetaDataByBookmark.Values)
        {
            if (metaData is IDisposable disp)
                disp.Dispose();
        }
    }
}
