/*
 * Declares a void handler that receives one UI automation element.
 */
namespace GarmeVan.ScreenReader
{
    public delegate void ScreenReaderElementEventHandler( UIAutomation.UIAutomationElement element );

}
