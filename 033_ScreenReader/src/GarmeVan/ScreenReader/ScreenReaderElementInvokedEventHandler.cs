/*
 * Declares an invoke handler taking the element and an already-handled flag.
 */
namespace GarmeVan.ScreenReader
{
    public delegate void ScreenReaderElementInvokedEventHandler( UIAutomation.UIAutomationElement element, bool wasAlreadyHandledInternally );

}
