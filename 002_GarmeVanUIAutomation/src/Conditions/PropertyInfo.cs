using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.Conditions {
    // The property test of a managed Condition: a fixed Value, or the value the element ValueOf names has.
    public class PropertyInfo {
        public PropertyIds      PropertyId;
        public object           Value;
        public PropertyValueOf? ValueOf;
        public bool             IgnoreCase;
        public bool             MatchSubstring;

        public override string ToString() {
            return $"{PropertyId}={(ValueOf != null ? ValueOf.ToString() : Value)}";
        }
    }
}
