/*
 * Wraps a unit for WPF binding by forwarding Name, Description and Id reads and Toggle calls to
 * it, and by turning the unit's change events into property-change notifications.
 */
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Modules.Debug
{
    public class DevToolCapableUnitViewModel : ViewModelBase
    {
        private readonly IDevToolCapableUnit unit;

        public DevToolCapableUnitViewModel(IDevToolCapableUnit unit)
        {
            this.unit = unit;
            unit.NameChanged += Unit_NameChanged;
            // Only the property name is raised, and bindings then read the current value from the
            // unit through the getters.
            unit.DescriptionChanged += (sender, rev) => OnPropertyChanged(nameof(Description));
        }

        public string Name => unit.Name;
        public string Description => unit.Description;
        public string Id => unit.Id;

        public void Toggle()
        {
            unit.Toggle();
        }

        private void Unit_NameChanged(IDevToolCapableUnit sender, string rev) => OnPropertyChanged(nameof(Name));
    }
}
