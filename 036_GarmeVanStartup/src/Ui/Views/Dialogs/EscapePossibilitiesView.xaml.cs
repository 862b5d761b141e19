using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="EscapePossibilitiesView" /> type.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "CA1707", Justification = "Reviewed.")]
    public sealed partial class EscapePossibilitiesView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EscapePossibilitiesView" /> class.
        /// </summary>
        public EscapePossibilitiesView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
