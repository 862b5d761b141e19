/*
 * Enumerates three speech speeds, Slow, Normal and Fast, for the SpeakSpeed setting.
 */
namespace GarmeVan.ScreenReader
{
    public enum SpeakSpeed
    {
        Slow,
        Normal,
        Fast,
    }
}
