/*
 * Lists colour filters, from none through inversion and greyscale to colour-blindness modes.
 */
namespace GarmeVan.Configuration
{


    public enum ColorFilter
    {
        Deuteranopia,
        Greyscale,
        GreyscaleInverted,
        Invert,
        None,
        Protanopia,
        Tritanopia
    }
}
