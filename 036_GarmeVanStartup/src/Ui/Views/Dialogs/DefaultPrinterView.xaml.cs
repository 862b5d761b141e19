using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="DefaultPrinterView" /> type.
    /// </summary>
    public sealed partial class DefaultPrinterView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultPrinterView" /> class.
        /// </summary>
        public DefaultPrinterView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
