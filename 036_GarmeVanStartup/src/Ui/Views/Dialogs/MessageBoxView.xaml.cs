using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="MessageBoxView" /> type.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "CA1707", Justification = "Reviewed.")]
    public sealed partial class MessageBoxView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxView" /> class.
        /// </summary>
        public MessageBoxView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
