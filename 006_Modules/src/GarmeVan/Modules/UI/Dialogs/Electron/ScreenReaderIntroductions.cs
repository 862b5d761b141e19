/*
 * No-result dialog for screen reader introductions, bound to the default session when constructed;
 * it has no settings and no close handling.
 */
namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using Contracts.Sessions;
    using Contracts.UI.Dialogs;
    using GarmeVan.Configuration;

    public class ScreenReaderIntroductions : Base.NoResultDialog
    {
        public ScreenReaderIntroductions(ISessions sessions, GarmeVanConfig config) : base("usp-dialogs-screenreaderintroductions", config)
        {
            BindToSession(sessions.Default);
        }
    }
}
