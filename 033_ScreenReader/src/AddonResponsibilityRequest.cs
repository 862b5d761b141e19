/*
 * Carries a UI Automation element to an addon and turns its yes/no answer into the result of the
 * inherited request task. IsResponsible completes it with true and IsNotResponsible with false.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Addons;
using GarmeVan.ScreenReader.Events;
using GarmeVan.UIAutomation;

sealed class AddonResponsibilityRequest : AsyncEventRequest<bool>, IAddonResponsibilityRequest
{
    readonly UIAutomationElement                      element;

    internal AddonResponsibilityRequest(UIAutomationElement element, IRPCCancellationTokenSource CancellationTokenSource) : base(CancellationTokenSource)
    {
        this.element               = element;
    }

    public UIAutomationElement              Element               => element;
    /// <summary>
    /// Complete uses TrySetResult, so only the first answer counts. An answer given after
    /// cancellation is ignored.
    /// </summary>
    public void                             IsResponsible()       => Complete(true);
    public void                             IsNotResponsible()    => Complete(false);
}
