/*
 * Enumerates the speak modes, Normal and Content, passed to addon speak checks.
 */
namespace GarmeVan.ScreenReader
{
    public enum SpeakMode
    {
        Normal,
        Content
    }
}
