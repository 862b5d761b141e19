/*
 * Pairs a logo image file path with its background color.
 */
namespace GarmeVan.Uwp
{
    public class Logo
    {
        public Color BackgroundColor;
        public string FilePath;
    }
}
