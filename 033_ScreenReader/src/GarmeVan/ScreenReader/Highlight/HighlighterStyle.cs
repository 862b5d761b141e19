/*
 * Enumerates highlighter outline styles: Normal and Dashed.
 */
namespace GarmeVan.ScreenReader.Highlight
{
    public enum HighlighterStyle
    {
        Normal,
        Dashed
    }
}
