/*
 * Preloadable print job manager dialog that hands the sessions to its base and ties only its
 * visibility, not a full binding, to the default session.
 */
namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using GarmeVan.Configuration;

    using JsonRPC;


    /// <summary>
    /// Shows the print job manager.
    /// </summary>
    public class PrintJobManager : Base.PreloadableDialog
    {
        public PrintJobManager(Contracts.Sessions.ISessions sessions, GarmeVanConfig config) : base(sessions, config, "usp-dialogs-printjobmanager")
        {
            BindVisibilityToSession(sessions.Default);
        }
    }
}
