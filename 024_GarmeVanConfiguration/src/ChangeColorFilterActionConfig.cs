using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// Settings used for the change desktop color filter actions.
    /// </summary>
    public class ChangeColorFilterActionConfig
    {
        /// <summary>
        /// Gets or sets the color filter to apply.
        /// </summary>
        public ColorFilter? Filter { get; set; }
    }
}
