using System;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
    /// <summary>
    /// The <see cref="MessageBoxButtons" /> enum.
    /// </summary>
    [Flags]
    public enum MessageBoxButtons
    {
        /// <summary>
        /// No button.
        /// </summary>
        None = 0,

        /// <summary>
        /// A Yes button.
        /// </summary>
        Yes = 0x01,

        /// <summary>
        /// A No button.
        /// </summary>
        No = 0x02,

        /// <summary>
        /// An Ok button.
        /// </summary>
        Ok = 0x04,

        /// <summary>
        /// A Cancel button.
        /// </summary>
        Cancel = 0x08
    }
}
