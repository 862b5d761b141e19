namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using Contracts.Services.RPC.Common;
    using Contracts.Sessions;
    using GarmeVan.Configuration;
    using GarmeVan.Contracts.Usps;

    public class VirtualKeyboard : Base.PreloadableDialog
    {
        private readonly bool forcePreload = true;
        public VirtualKeyboard(ISessions sessions, GarmeVanConfig config) : base(sessions, config, "usp-dialogs-virtualkeyboard")
        {
        }

        public override bool ForcePreload => forcePreload;
    }
}
