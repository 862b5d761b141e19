/*
 * No-result dialog wrapping the RemainingSessionTime WPF window; it initialises the window at
 * construction and, though it receives the windows service, binds to no session.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using System.Windows;

    using DryIoc;
    using Contracts.Sessions;
    using Contracts.Windows;
    using Base;
    using JsonRPC;
    using GarmeVan.Configuration;

    public class RemainingSessionTime : WpfNoResultDialog<Windows.RemainingSessionTime>
    {
        public RemainingSessionTime(IContainer container, Contracts.Windows.IWindows windows, GarmeVanConfig config) : base(container, windows, "usp-dialogs-remainingsessiontime", config)
        {
            InitializeWpfDialog();
        }
    }
}
