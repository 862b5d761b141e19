/*
 * Wraps a translation request for a string id as an async event request. The request is completed
 * through the base class, either with translated text or with a rejection.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Events;

internal sealed class TranslationRequest : AsyncEventRequest<TranslationResponse>, IAsyncTranslationRequestEventArgs
{
    private readonly string _stringId;

    internal TranslationRequest(string stringId, IRPCCancellationTokenSource cts) : base(cts)
    {
        _stringId = stringId;
    }

    public string StringId => _stringId;
    /// <summary>
    /// Respond and Reject both end in Complete, with a response that either carries text or marks a
    /// refusal.
    /// </summary>
    public void Respond(string text)
    {
        Complete(TranslationResponse.Respond(text));
    }

    public void Reject()
    {
        Complete(TranslationResponse.Reject());
    }
}
