/*
 * No-result dialog wrapping the AdministrationDialog WPF window; construction initialises the
 * window first and then binds the dialog to the default session, the same order the other
 * session-bound WPF dialogs use.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using Contracts.Sessions;
    using Contracts.Windows;
    using Base;
    using DryIoc;
    using JsonRPC;
    using GarmeVan.Configuration;
    using GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration;
    using System.Windows;


    public class Administration : WpfNoResultDialog<AdministrationDialog>
    {
        public Administration(DryIoc.IContainer container, Contracts.Windows.IWindows windows, ISessions sessions, GarmeVanConfig config) : base(container, windows, "usp-dialogs-administration", config)
        {
            InitializeWpfDialog();
            BindToSession(sessions.Default);
        }

    }
}
