/*
 * Virtual keyboard dock modes; the default value 0 is Docked.
 */
namespace GarmeVan.Configuration
{
    public enum VirtualKeyboardDockMode
    {
        Docked,
        Floating
    }
}
