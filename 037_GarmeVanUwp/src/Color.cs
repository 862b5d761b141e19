/*
 * Holds one RGBA color as four byte channels, each 0 to 255.
 */
namespace GarmeVan.Uwp
{
    public class Color
    {
        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Alpha;
    }
}
