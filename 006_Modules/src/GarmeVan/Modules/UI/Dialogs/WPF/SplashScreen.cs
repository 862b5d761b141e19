/*
 * No-result dialog wrapping the SplashScreen WPF window, built with a null windows service and no
 * session binding, and initialised at construction.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using Base;
    using DryIoc;
    using Windows;
    using GarmeVan.Configuration;

    public class SplashScreen : Base.WpfNoResultDialog<Windows.SplashScreen>
    {
        public SplashScreen(IContainer container, GarmeVanConfig config) : base(container, null, "usp-dialogs-splashscreen", config)
        {
            InitializeWpfDialog();
        }
    }
}
