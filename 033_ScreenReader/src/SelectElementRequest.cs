using System;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.ScreenReader.Events;
using GarmeVan.UIAutomation;

/// <summary>
/// Asks an add-on which element to select instead of <see cref="Element"/> (the one before is <see cref="OldElement"/>):
/// Resolve names it, Reject selects none, UseDefault keeps the element.
/// </summary>
internal sealed class SelectElementRequest : DefaultableEventRequest<SelectElementResponse>, IAsyncSelectElementEventRequestArgs
{
    internal SelectElementRequest(UIAutomationElement element, UIAutomationElement oldElement, IRPCCancellationTokenSource cancellationTokenSource) : base(cancellationTokenSource)
    {
        Element = element;
        OldElement = oldElement;
    }

    public UIAutomationElement Element { get; }

    public UIAutomationElement OldElement { get; }

    public void Resolve(UIAutomationElement? element = null)
    {
        Complete(SelectElementResponse.Resolve(element));
    }

    public void Reject()
    {
        Complete(SelectElementResponse.Reject());
    }

    public async Task Use(Func<IAsyncSelectElementEventRequestArgs, Task<UIAutomationElement?>> caller)
    {
        try
        {
            Resolve(await caller(this));
        }
        catch
        {
            Reject();
        }
    }
}
