/*
 * Builds the main window. A new ApplicationViewModel is created through the DryIoc container and
 * set as DataContext before InitializeComponent, so XAML bindings find it when the markup loads.
 * Each time the MainViewModel property changes, the size-change behavior on this window is
 * switched off.
 */
using System.ComponentModel;
using DryIoc;
using IContainer = DryIoc.IContainer;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF;

namespace GarmeVan.Startup.Ui.Views.Windows
{
    /// <summary>
    /// The <see cref="ApplicationWindow" /> type.
    /// </summary>
    public sealed partial class ApplicationWindow : System.Windows.Window
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationWindow" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public ApplicationWindow(IContainer container)
        {
            ApplicationViewModel applicationViewModel = container.New<ApplicationViewModel>();
            this.DataContext = applicationViewModel;
            this.InitializeComponent();
            applicationViewModel.PropertyChanged += (sender, e) =>
            {
                // PropertyChanged fires for every property, so changes to any other property are
                // ignored.
                if (e.PropertyName != nameof(ApplicationViewModel.MainViewModel))
                {
                    return;
                }

                // Passing false switches the attached behavior off for this window on each
                // MainViewModel change.
                NordeTranSizeChangeBehavior.SetNordeTranSizeChange(this, false);
            };
        }

        #endregion
    }
}
