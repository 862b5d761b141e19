namespace GarmeVan.Modules.Contracts.UI
{
    /// <summary>
    /// Declares a callback that receives a visibility state as the bool isVisible.
    /// </summary>
    public delegate void VisibilityChangedEventHandler(bool isVisible);
}
