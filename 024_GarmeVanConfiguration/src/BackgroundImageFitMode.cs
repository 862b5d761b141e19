/*
 * Lists how a background image is placed: centred, filled or stretched.
 */
namespace GarmeVan.Configuration
{


    public enum BackgroundImageFitMode
    {
        Center,
        Fill,
        Stretch
    }
}
