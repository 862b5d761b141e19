/*
 * Holds one bindable value of type T and raises PropertyChanged for Value only when a set changes
 * it under the type's default equality.
 */
using System.Collections.Generic;

namespace GarmeVan.WPF.ViewModels
{
    public class SimpleDataViewModel<T> : ViewModelBase
    {
        private T data;

        public T Value
        {
            get => data;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(data, value))
                {
                    data = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
