using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="AutoLogonUserSettingsView" /> type.
    /// </summary>
    public sealed partial class AutoLogonUserSettingsView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoLogonUserSettingsView" /> class.
        /// </summary>
        public AutoLogonUserSettingsView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
