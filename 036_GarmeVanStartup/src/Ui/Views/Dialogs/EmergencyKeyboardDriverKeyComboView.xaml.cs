using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="EmergencyKeyboardDriverKeyComboView" /> type.
    /// </summary>
    public sealed partial class EmergencyKeyboardDriverKeyComboView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EmergencyKeyboardDriverKeyComboView" /> class.
        /// </summary>
        public EmergencyKeyboardDriverKeyComboView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
