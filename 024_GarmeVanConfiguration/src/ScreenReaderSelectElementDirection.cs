/*
 * Element selection directions; the default value 0 is Next, and Previous is 1.
 */
namespace GarmeVan.Configuration
{
    public enum ScreenReaderSelectElementDirection
    {
        Next,
        Previous
    }
}
