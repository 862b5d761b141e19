/*
 * Holds a preset selection as names, plus disabled filters of untyped shape.
 */
namespace GarmeVan.Configuration
{


    public class WindowManagementPresetConfig
    {
        public object DisabledFilters { get; set; }

        public string[] Selection { get; set; }
    }
}
