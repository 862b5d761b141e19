/*
 * No-result dialog wrapping the IdleImminent WPF window; construction initialises the window and
 * then binds the dialog to the default session, with no settings or close handling.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using System.Windows;

    using Contracts.Sessions;
    using Contracts.Windows;
    using Base;
    using JsonRPC;
    using GarmeVan.Configuration;

    public class IdleImminent : WpfNoResultDialog<Windows.IdleImminent>
    {
        public IdleImminent(DryIoc.IContainer container, Contracts.Windows.IWindows windows, ISessions sessions, GarmeVanConfig config) : base(container, windows, "usp-dialogs-idleimminent", config)
        {
            InitializeWpfDialog();

            BindToSession(sessions.Default);
        }
    }
}
