namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
    /// <summary>
    /// The <see cref="MessageBoxResult" /> enum.
    /// </summary>
    public enum MessageBoxResult
    {
        /// <summary>
        /// Yes.
        /// </summary>
        Yes,

        /// <summary>
        /// No.
        /// </summary>
        No,

        /// <summary>
        /// Ok.
        /// </summary>
        Ok,

        /// <summary>
        /// Cancel.
        /// </summary>
        Cancel
    }
}
