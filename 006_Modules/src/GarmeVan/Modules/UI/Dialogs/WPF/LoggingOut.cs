/*
 * No-result dialog wrapping the LoggingOut WPF window; it initialises the window at construction
 * but, unlike the session-bound dialogs, takes no sessions and binds to none.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using System.Windows;

    using Base;
    using DryIoc;
    using JsonRPC;
    using GarmeVan.Configuration;
    using GarmeVan.Modules.UI.Dialogs.WPF.Windows;
    using Contracts.Windows;

    public class LoggingOut : WpfNoResultDialog<Windows.LoggingOut>
    {
        public LoggingOut(DryIoc.IContainer container, IWindows windows, GarmeVanConfig config) : base(container, windows, "usp-dialogs-loggingoutmessage", config)
        {
            InitializeWpfDialog();
        }
    }
}
