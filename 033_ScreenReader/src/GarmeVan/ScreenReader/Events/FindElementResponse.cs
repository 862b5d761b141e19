/*
 * Carries the element produced by a find request; the constructor stores it unchanged, including
 * null.
 */
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Events
{
    public sealed class FindElementResponse
    {
        private readonly UIAutomationElement element;

        public FindElementResponse(UIAutomationElement element)
        {
            this.element = element;
        }

        public UIAutomationElement Element => element;
    }
}
