using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Pages
{
    /// <summary>
    /// The <see cref="LocalClientSettingsView" /> type.
    /// </summary>
    public sealed partial class LocalClientSettingsView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalClientSettingsView" /> class.
        /// </summary>
        public LocalClientSettingsView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
