using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="PlugAndPlayDevicesView" /> type.
    /// </summary>
    public sealed partial class PlugAndPlayDevicesView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugAndPlayDevicesView" /> class.
        /// </summary>
        public PlugAndPlayDevicesView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
