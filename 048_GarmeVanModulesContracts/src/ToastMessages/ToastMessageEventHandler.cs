namespace GarmeVan.Modules.Contracts.ToastMessages
{
    /// <summary>
    /// Declares a callback that receives the toast message concerned.
    /// </summary>
    public delegate void ToastMessageEventHandler(IToastMessage toastMessage);
}
