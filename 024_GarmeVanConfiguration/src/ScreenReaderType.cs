/*
 * Screen reader types; the default value 0 is Jaws, and None is 2.
 */
namespace GarmeVan.Configuration
{
    public enum ScreenReaderType
    {
        Jaws,
        Narrator,
        None,
        Nvda,
        GarmeVan,
        Hints,
        Jupiter,
        ScreenReaderPinger
    }
}
