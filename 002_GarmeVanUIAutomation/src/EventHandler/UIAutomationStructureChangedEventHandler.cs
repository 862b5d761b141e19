/*
 * Forwards native structure-change callbacks to a managed delegate with the wrapped sender, the
 * change type and the runtime id array. Unlike the other adapters, its constructor takes a
 * non-nullable automation instance.
 */
using Interop.UIAutomationClient;
using System;

namespace GarmeVan.UIAutomation.EventHandler
{
    public class UIAutomationStructureChangedEventHandler : UIAutomationBaseEventHandler<UIAutomationStructureChangedEventHandler.EventHandler>, IUIAutomationStructureChangedEventHandler
    {
        public UIAutomationStructureChangedEventHandler(EventHandler listener, UIAutomation automation) : base(listener, automation)
        {
        }

        public void HandleStructureChangedEvent(IUIAutomationElement sender, StructureChangeType changeType, int[] runtimeId)
        {
            // The runtimeId array is passed through as received. The delegate declares it
            // nullable, so listeners have to handle a null array.
            Listener(sender is null ? null : UIAutomationElement.From(sender, automation), changeType, runtimeId);
        }

        public class RegisteredEventHandle : RegisteredEventHandle<UIAutomationStructureChangedEventHandler>
        {
            public RegisteredEventHandle(UIAutomationStructureChangedEventHandler handler, Action onUnregister) : base(handler, onUnregister)
            {
            }
        }

        public delegate void EventHandler(UIAutomationElement? sender, StructureChangeType changeType, int[]? runtimeId);
    }
}
