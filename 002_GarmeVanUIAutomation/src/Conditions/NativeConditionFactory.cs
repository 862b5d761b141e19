using System;
using System.Linq;
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.Conditions {
    // Turns a managed Condition into the UI Automation condition it describes; window and process
    // conditions go through the handles and process ids the ConditionContext collected.
    public class NativeConditionFactory {
        private readonly UIAutomation automation;

        public NativeConditionFactory(UIAutomation automation) {
            this.automation = automation;
        }

        public UIAutomationCondition From(Condition condition, ConditionContext context) {
            switch (condition.Type) {
                case ConditionType.True:
                    return automation.CreateTrueCondition();

                case ConditionType.False:
                    return automation.CreateFalseCondition();

                case ConditionType.Not:
                    return automation.CreateNotCondition(From(condition.SubConditions[0], context));

                case ConditionType.All:
                    return condition.SubConditions.Length == 0
                        ? automation.CreateTrueCondition()
                        : And(condition.SubConditions.Select(c => From(c, context)).ToArray());

                case ConditionType.Any:
                    return condition.SubConditions.Length == 0
                        ? automation.CreateTrueCondition()
                        : automation.CreateOrConditionFromArray(condition.SubConditions.Select(c => From(c, context)).ToArray());

                case ConditionType.Property: {
                    var property = condition.Property;
                    object value = property.ValueOf == PropertyValueOf.Start
                        ? context.StartElement?.Properties.From(property.PropertyId, true).Value
                        : property.Value;
                    // Values that crossed the pipe come as JSON gives them (enums as names, numbers as long,
                    // the bounds of HasBounds as an array).
                    if (value is Newtonsoft.Json.Linq.JArray array)
                        value = array.ToObject<double[]>();
                    value = value == ConditionFactory.DoesNotExist
                        ? automation.ReservedNotSupportedValue
                        : PropertyInfos.FromPropertyId(property.PropertyId).ConstraintTypeValue(value);

                    var flags = (property.IgnoreCase ? PropertyConditionFlags.IgnoreCase : PropertyConditionFlags.None)
                                | (property.MatchSubstring ? PropertyConditionFlags.MatchSubstring : PropertyConditionFlags.None);
                    return automation.CreatePropertyConditionEx(property.PropertyId, value, flags);
                }

                case ConditionType.WindowTitle:
                    context.WindowTitleToHandles.TryGetValue(condition.WindowTitle.ToString(), out var handles);
                    return AnyOf(PropertyIds.NativeWindowHandle, handles?.Select(h => (object)h.ToInt32()));

                case ConditionType.ProcessName:
                    context.ProcessNameToIds.TryGetValue(condition.ProcessName, out var processIds);
                    return AnyOf(PropertyIds.ProcessId, processIds?.Select(id => (object)id));

                case ConditionType.ProcessModulePath:
                    return context.ProcessModulePathToId.TryGetValue(condition.ProcessModulePath, out int processId)
                        ? automation.CreatePropertyCondition(PropertyIds.ProcessId, processId)
                        : automation.CreateFalseCondition();

                default:
                    throw new NotSupportedException();
            }
        }

        public UIAutomationCondition And(UIAutomationCondition[] conditions) {
            return automation.CreateAndConditionFromArray(conditions);
        }

        private UIAutomationCondition AnyOf(PropertyIds propertyId, System.Collections.Generic.IEnumerable<object> values) {
            var conditions = (values ?? Enumerable.Empty<object>())
                .Select(value => automation.CreatePropertyCondition(propertyId, value))
                .ToArray();
            return conditions.Length == 0
                ? automation.CreateFalseCondition()
                : automation.CreateOrConditionFromArray(conditions);
        }
    }
}
