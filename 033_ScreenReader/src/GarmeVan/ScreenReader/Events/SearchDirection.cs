/*
 * Enumerates the two element search directions, Next and Previous.
 */
namespace GarmeVan.ScreenReader.Events
{
    public enum SearchDirection
    {
        Next,
        Previous
    }
}
