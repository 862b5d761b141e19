/*
 * Highlighter styles; the default value 0 is Dashed, not Normal.
 */
namespace GarmeVan.Configuration
{
    public enum ScreenReaderHighlighterStyle
    {
        Dashed,
        Normal
    }
}
