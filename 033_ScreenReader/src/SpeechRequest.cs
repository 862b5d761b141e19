/*
 * Describes what to speak, either plain text or a text range extraction. Implicit conversions let
 * a bare string or extraction stand in for a request, leaving the nullable options unset.
 */
using System;
using GarmeVan.UIAutomation;

internal sealed class SpeechRequest
{
    public string Text;
    public TextRangeExtraction TextRangeExtraction;
    public bool? SpeakInElementLanguage;
    public bool? IsTranslatable;
    public Func<string, string> OnPostTranslation;

    public static implicit operator SpeechRequest(string text) =>
        new SpeechRequest { Text = text };
    public static implicit operator SpeechRequest(TextRangeExtraction textRangeExtraction) => new SpeechRequest
    {
        TextRangeExtraction = textRangeExtraction,
    };
}
