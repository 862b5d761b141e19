using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Pages
{
    /// <summary>
    /// The <see cref="AutoStartSettingsView" /> type.
    /// </summary>
    public sealed partial class AutoStartSettingsView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoStartSettingsView" /> class.
        /// </summary>
        public AutoStartSettingsView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
