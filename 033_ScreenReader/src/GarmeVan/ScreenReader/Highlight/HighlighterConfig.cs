using System.Drawing;

namespace GarmeVan.ScreenReader.Highlight
{
    /// <summary>
    /// How a <see cref="Highlighter"/> draws: the inner ring (Color, InnerSize) between two border rings
    /// (BorderColor, BorderSize), on a background, Margin pixels around the element, faded in and out.
    /// </summary>
    public sealed class HighlighterConfig
    {
        public bool Enabled { get; set; } = true;
        public Color Color { get; set; } = Color.OrangeRed;
        public Color BorderColor { get; set; } = Color.Black;
        public Color BackgroundColor { get; set; } = Color.Transparent;
        public int BorderSize { get; set; } = 1;
        public int InnerSize { get; set; } = 2;
        public int Margin { get; set; }
        public HighlighterStyle Style { get; set; } = HighlighterStyle.Normal;
        public float FadeDurationInSeconds { get; set; } = 0.2f;
    }
}
