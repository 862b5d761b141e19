/*
 * Result of an element selection: Resolve wraps the chosen element, while Reject produces a
 * response whose Element is null, so callers tell them apart by checking for null.
 */
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Events
{
    public sealed class SelectElementResponse
    {
        private readonly UIAutomationElement element;
        
        private SelectElementResponse(UIAutomationElement element)
        {
            this.element = element;
        }

        public UIAutomationElement Element => element;

        public static SelectElementResponse Resolve(UIAutomationElement element)
        {
            return new SelectElementResponse(element);
        }

        public static SelectElementResponse Reject()
        {
            return new SelectElementResponse(null);
        }
    }
}
