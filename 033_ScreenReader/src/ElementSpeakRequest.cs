/*
 * Asks whether an element may be spoken in a given speak mode. The request is answered with a
 * CanSpeakResponse, either directly through Resolve and Reject or by running a callback through
 * Use.
 */
using System;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.ScreenReader;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.UIAutomation;

sealed class ElementSpeakRequest : DefaultableEventRequest<CanSpeakResponse>, IAsyncElementCanSpeakEventRequestArgs
{
    readonly UIAutomationElement                 element;
    readonly SpeakMode                           speakMode;
    public   UIAutomationElement                 Element   => element;
    public   SpeakMode                           SpeakMode => speakMode;

    internal ElementSpeakRequest(UIAutomationElement element, SpeakMode speakMode, IRPCCancellationTokenSource CancellationTokenSource) : base(CancellationTokenSource)
    {
        this.element   = element;
        this.speakMode = speakMode;
    }

    public void Resolve(bool canSpeak)
        => Complete(new CanSpeakResponse(canSpeak));

    /// <summary>
    /// Rejecting means "cannot speak", the same as resolving with false.
    /// </summary>
    public void Reject()
        => Resolve(false);

    public async Task Use(Func<IAsyncElementCanSpeakEventRequestArgs, Task<bool>> caller)
    {
        try
        {
            // The callback receives this request, so it can read Element and SpeakMode.
            var canSpeak = await caller(this);
            Resolve(canSpeak);
        }
        catch
        {
            // Any exception from the callback is swallowed and becomes a "cannot speak" answer.
            Reject();
        }
    }
}
