/*
 * Combines a background colour string with optional image settings. Color is kept as raw text with
 * no parsing, and Image is null until assigned.
 */
namespace GarmeVan.Configuration
{
    public class BackgroundConfig
    {
        private string color;
        private BackgroundImageConfig image;

        public string Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        public BackgroundImageConfig Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }
    }
}
