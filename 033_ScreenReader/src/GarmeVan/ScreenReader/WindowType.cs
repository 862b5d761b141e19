/*
 * Enumerates seven window kinds, four of them highlighters, plus dialog, virtual keyboard and
 * narrator.
 */
namespace GarmeVan.ScreenReader
{
    public enum WindowType
    {
        OtherHighlighter,
        FocusHighlighter,
        CurrentHighlighter,
        TextRangeHighlighter,
        Dialog,
        VirtualKeyboard,
        ScreenReaderNarrator,
    }

}
