/*
 * Base for the event-handler adapters: stores the listener delegate and the UIAutomation instance
 * used to wrap native senders, and Ensure replaces that instance after construction.
 */
namespace GarmeVan.UIAutomation.EventHandler
{
    public abstract class UIAutomationBaseEventHandler<TEventHandler> where TEventHandler : class
    {
        public readonly TEventHandler Listener;
        protected UIAutomation automation;

        internal void Ensure(UIAutomation automation)
        {
            this.automation = automation;
        }

        public UIAutomationBaseEventHandler(TEventHandler listener, UIAutomation automation)
        {
            Listener = listener;
            this.automation = automation;
        }
    }
}
