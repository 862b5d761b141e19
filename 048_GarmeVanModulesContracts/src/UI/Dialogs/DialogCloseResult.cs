namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public enum DialogCloseResult
    {
        /// <summary>
        /// Unknown result.
        /// </summary>
        Unknown,

        /// <summary>
        /// Dialog was closed with 'ok'
        /// </summary>
        Ok,

        /// <summary>
        /// Dialog was closed with 'cancel'
        /// </summary>
        Cancel,

        /// <summary>
        /// Dialog was closed with 'yes'
        /// </summary>
        Yes,

        /// <summary>
        /// Dialog was closed with 'no'
        /// </summary>
        No
    }
}
