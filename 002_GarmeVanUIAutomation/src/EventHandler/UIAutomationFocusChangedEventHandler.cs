/*
 * Turns native focus-change callbacks into calls of a managed delegate that receives a wrapped
 * sender, or null when the native sender is null. The automation argument may be null at
 * construction, and Ensure can supply it later. The nested handle pairs this handler with its
 * unregister action.
 */
using Interop.UIAutomationClient;
using System;

namespace GarmeVan.UIAutomation.EventHandler
{
    public class UIAutomationFocusChangedEventHandler : UIAutomationBaseEventHandler<UIAutomationFocusChangedEventHandler.EventHandler>, IUIAutomationFocusChangedEventHandler
    {
        public UIAutomationFocusChangedEventHandler(EventHandler listener, UIAutomation? automation = null) : base(listener, automation!)
        {
        }

        public void HandleFocusChangedEvent(IUIAutomationElement sender)
        {
            Listener(sender is null ? null : UIAutomationElement.From(sender, automation));
        }

        public class RegisteredEventHandle : RegisteredEventHandle<UIAutomationFocusChangedEventHandler>
        {
            public RegisteredEventHandle(UIAutomationFocusChangedEventHandler handler, Action onUnregister) : base(handler, onUnregister) { }
        }

        public delegate void EventHandler(UIAutomationElement? sender);
    }
}
