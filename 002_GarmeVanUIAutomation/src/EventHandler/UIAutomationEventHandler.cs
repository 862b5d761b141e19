/*
 * Adapts the native automation-event callback to a managed delegate by wrapping the sender with
 * the stored UIAutomation and casting the int id to EventIds. The constructor passes on an
 * automation that may be null. Ensure can set it later, and From receives whatever is stored when
 * the event arrives.
 */
using Interop.UIAutomationClient;
using GarmeVan.UIAutomation.Enums;
using System;

namespace GarmeVan.UIAutomation.EventHandler
{
    public class UIAutomationEventHandler : UIAutomationBaseEventHandler<UIAutomationEventHandler.EventHandler>, IUIAutomationEventHandler
    {
        public UIAutomationEventHandler(EventHandler listener, UIAutomation? automation = null) : base(listener, automation!)
        {
        }

        public void HandleAutomationEvent(IUIAutomationElement sender, int eventId)
        {
            Listener(sender is null ? null : UIAutomationElement.From(sender, automation), (EventIds)eventId);
        }

        public class RegisteredEventHandle : RegisteredEventHandle<UIAutomationEventHandler>
        {
            public RegisteredEventHandle(UIAutomationEventHandler handler, Action onUnregister) : base(handler, onUnregister)
            {
            }
        }

        public delegate void EventHandler(UIAutomationElement? sender, EventIds eventId);
    }
}
