namespace GarmeVan.WPF.ViewModels
{
    /// <summary>Marks a view model that notifies its view.</summary>
    public interface INotifyingViewModel
    {
    }
}
