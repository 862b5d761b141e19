/*
 * Unit modes; the default value 0 is Percentage, and Pixel is 1.
 */
namespace GarmeVan.Configuration
{
    public enum UnitMode
    {
        Percentage,
        Pixel
    }
}
