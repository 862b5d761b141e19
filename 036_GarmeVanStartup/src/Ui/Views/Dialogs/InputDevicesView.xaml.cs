using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="InputDevicesView" /> type.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "CA1707", Justification = "Reviewed.")]
    public sealed partial class InputDevicesView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputDevicesView" /> class.
        /// </summary>
        public InputDevicesView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
