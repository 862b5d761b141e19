/*
 * Declares an initialization hook that receives an external addon and a screen reader.
 */
namespace GarmeVan.ScreenReader.Addons
{
    public interface IAddonModule
    {
        void Initialize( IExternalAddon addon, IScreenReader screenReader );
    }
}
