using Interop.UIAutomationClient;
using JsonRPC;

namespace GarmeVan.UIAutomation.Conditions
{
    [RPC("garmeVan.uiAutomation.uiAutomationCondition")]
    public class UIAutomationCondition : ComWrapper<IUIAutomationCondition>
    {
        public static UIAutomationCondition From(IUIAutomationCondition condition)
        {
            return Get(condition, () => new UIAutomationCondition(condition));
        }

        private UIAutomationCondition(IUIAutomationCondition condition)
            : base(condition)
        {
        }
    }
}
