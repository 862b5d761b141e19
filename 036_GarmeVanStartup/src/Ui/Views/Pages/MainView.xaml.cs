using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Pages
{
    /// <summary>
    /// The <see cref="MainView" /> type.
    /// </summary>
    public sealed partial class MainView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainView" /> class.
        /// </summary>
        public MainView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
