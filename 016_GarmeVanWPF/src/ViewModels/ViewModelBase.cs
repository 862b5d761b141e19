/*
 * Base for view models that implements INotifyPropertyChanged, with property names taken from the
 * caller; an empty name stands for every property.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarmeVan.WPF.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnAllPropertiesChanged() => OnPropertyChanged("");

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected static bool HasPropertyChanged(PropertyChangedEventArgs args, string propertyName)
        {
            // A null or empty name matches any property, which fits the empty name sent by
            // OnAllPropertiesChanged.
            return string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == propertyName;
        }
    }
}
