/*
 * Preloadable virtual keyboard dialog that always asks for preloading, since ForcePreload returns
 * a field fixed at true; no session binding is done here.
 */
namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using Contracts.Sessions;
    using GarmeVan.Configuration;

    public class VirtualKeyboard : Base.PreloadableDialog
    {
        private readonly bool forcePreload = true;
        public VirtualKeyboard(ISessions sessions, GarmeVanConfig config) : base(sessions, config, "usp-dialogs-virtualkeyboard")
        {
        }

        public override bool ForcePreload => forcePreload;
    }
}
