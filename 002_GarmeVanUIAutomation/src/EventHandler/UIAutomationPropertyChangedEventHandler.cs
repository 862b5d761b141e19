/*
 * Forwards native property-change callbacks to a managed delegate. It wraps the sender with the
 * stored UIAutomation and casts the numeric id to PropertyIds, and it passes the new value on as
 * received.
 */
using Interop.UIAutomationClient;
using GarmeVan.UIAutomation.Enums;
using System;

namespace GarmeVan.UIAutomation.EventHandler
{
    public class UIAutomationPropertyChangedEventHandler : UIAutomationBaseEventHandler<UIAutomationPropertyChangedEventHandler.EventHandler>, IUIAutomationPropertyChangedEventHandler
    {
        public UIAutomationPropertyChangedEventHandler(EventHandler listener, UIAutomation? automation = null) : base(listener, automation!)
        {
        }

        public void HandlePropertyChangedEvent(IUIAutomationElement sender, int propertyId, object newValue)
        {
            // A null native sender reaches the listener as null without calling From. An id
            // outside PropertyIds still casts, giving an unnamed enum value.
            Listener(sender is null ? null : UIAutomationElement.From(sender, automation), (PropertyIds)propertyId, newValue);
        }

        public class RegisteredEventHandle : RegisteredEventHandle<UIAutomationPropertyChangedEventHandler>
        {
            public RegisteredEventHandle(UIAutomationPropertyChangedEventHandler handler, Action onUnregister) : base(handler, onUnregister) { }
        }

        public delegate void EventHandler(UIAutomationElement? sender, PropertyIds propertyId, object value);
    }
}
