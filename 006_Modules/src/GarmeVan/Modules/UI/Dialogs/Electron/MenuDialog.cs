/*
 * No-result menu dialog that keeps the settings it is given and binds itself to the default
 * session when constructed.
 */
namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using Contracts.Sessions;
    using Contracts.UI.Dialogs;
    using GarmeVan.Configuration;

    public class MenuDialog : Base.NoResultDialog, IMenuDialog
    {
        private readonly MenuDialogSettings settings;

        public MenuDialog(ISessions sessions, GarmeVanConfig config, MenuDialogSettings settings) : base("usp-dialogs-menudialog", config)
        {
            // Kept as passed, with no default fallback, so Settings may be null.
            this.settings = settings;

            BindToSession(sessions.Default);
        }

        public MenuDialogSettings Settings => settings;
    }
}
