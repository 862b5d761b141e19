/*
 * No-result dialog wrapping the PrerequisitesDialog WPF window; it passes null for the windows
 * service to its base, takes no sessions, and initialises the window at construction.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using System.Windows;
    using Contracts.Sessions;
    using Base;
    using JsonRPC;
    using GarmeVan.Configuration;
    using Windows;
    using DryIoc;

    public class PrerequisitesDialog : WpfNoResultDialog<Windows.PrerequisitesDialog>
    {
        public PrerequisitesDialog(IContainer container, GarmeVanConfig config) : base(container, null, "usp-dialogs-prerequisitesdialog", config)
        {
            InitializeWpfDialog();
        }
    }
}
