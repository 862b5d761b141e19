/*
 * Makes the screen reader pass over elements matched by the IsFromCallingProcess condition.
 * Registering handlers that reject the current-element selection, focused-element selection and
 * can-speak requests stops those elements from being selected or spoken.
 */
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.UIAutomation.Conditions;

namespace GarmeVan.ScreenReader.Addons.BuildIn
{
    public sealed class IgnoreInternalsAddon : IAddonModule
    {
        public void Initialize(IExternalAddon addon, IScreenReader screenReader)
        {
            ConditionFactory factory = ConditionFactory.Instance;
            // AnyOf wraps the single condition, so this addon handles exactly the elements that
            // condition accepts.
            addon.ResponsibilityCondition = factory.AnyOf(factory.IsFromCallingProcess());
            addon.SelectCurrentElementRequest += delegate (IAddon x, IAsyncSelectElementEventRequestArgs y)
            {
                y.Reject();
            };
            addon.SelectFocusedElementRequest += delegate (IAddon x, IAsyncSelectElementEventRequestArgs y)
            {
                y.Reject();
            };
            addon.CanSpeakElementRequest += delegate (IAddon x, IAsyncElementCanSpeakEventRequestArgs y)
            {
                y.Reject();
            };
        }
    }
}
