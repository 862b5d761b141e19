/*
 * Appearance settings for one highlighter: colors as strings, sizes as long integers, a style, an
 * on/off switch and a fade time in seconds.
 */
namespace GarmeVan.Configuration
{
    public class ScreenReaderHighlighterConfig
    {
        public string BackgroundColor { get; set; }

        public string BorderColor { get; set; }

        public long BorderSize { get; set; }

        public string Color { get; set; }

        public bool Enabled { get; set; }

        public double FadeDurationInSeconds { get; set; }

        public long InnerSize { get; set; }

        public long Margin { get; set; }

        public ScreenReaderHighlighterStyle Style { get; set; }
    }
}
