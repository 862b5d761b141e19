using JsonRPC;
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.Conditions {
    // The public surface of ConditionFactory (IScreenReader.ConditionFactory hands it to RPC callers).
    [RPC("garmeVan.uiAutomation.conditionFactory")]
    public interface IConditionFactory {
        [RPC]
        Condition AllOf(params Condition[] conditions);

        [RPC]
        Condition NotAllOf(params Condition[] conditions);

        [RPC]
        Condition And(params Condition[] conditions);

        [RPC]
        Condition AnyOf(params Condition[] conditions);

        [RPC]
        Condition NotAnyOf(params Condition[] conditions);

        [RPC]
        Condition Or(params Condition[] conditions);

        [RPC]
        Condition Not(Condition condition);

        [RPC]
        Condition True();

        [RPC]
        Condition False();

        [RPC]
        Condition PropertyExists(PropertyIds propertyId);

        [RPC]
        Condition NotPropertyExists(PropertyIds propertyId);

        [RPC]
        Condition Property(PropertyIds propertyId, object value, PropertyConditionFlags flags = PropertyConditionFlags.None);

        [RPC]
        Condition[] Properties(PropertyIds propertyId, object[] values, PropertyConditionFlags flags = PropertyConditionFlags.None);

        [RPC]
        Condition PropertyOf(PropertyIds propertyId, PropertyValueOf valueOf, PropertyConditionFlags flags = PropertyConditionFlags.None);

        [RPC]
        Condition IsFromCallingProcess();

        [RPC]
        Condition IsFromStartElementProcess();

        [RPC]
        Condition HasPattern(PatternIds patternId);

        [RPC]
        Condition[] HasPatterns(params PatternIds[] patternIds);

        [RPC]
        Condition IsInvokable();

        [RPC]
        Condition IsControlType(params ControlTypes[] controlTypes);

        [RPC]
        Condition IsNotControlType(params ControlTypes[] controlTypes);

        [RPC]
        Condition IsAriaRole(params string[] roles);

        [RPC]
        Condition IsNotAriaRole(params string[] roles);

        [RPC]
        Condition IsHeadingLevel(HeadingLevel headingLevel);

        [RPC]
        Condition IsInteractive();

        [RPC]
        Condition PropertyHasText(PropertyIds propertyId);

        [RPC]
        Condition IsWindowTitle(string value, bool ignoreCase, bool matchSubstring);

        [RPC]
        Condition IsProcessPath(string value);

        [RPC]
        Condition IsProcessName(string value);

        [RPC]
        Condition IsControl();

        [RPC]
        Condition IsContentControl();

        [RPC]
        Condition HasBounds();
    }
}
