/*
 * Turns a high-level condition into a native UI Automation condition for a given screen reader and
 * element, optionally narrowed by the screen reader's tree filter.
 */
using GarmeVan.UIAutomation.Conditions;

internal static class ConditionExtensions
{
    public static UIAutomationCondition From(this NativeConditionFactory factory, GarmeVan.ScreenReader.ScreenReader screenReader, GarmeVan.UIAutomation.Conditions.Condition condition, GarmeVan.UIAutomation.UIAutomationElement forElement, bool additionalFilter)
    {
        var conditionContext = ConditionContextFactory.From(screenReader, condition, forElement);

        // Optimize and the factory receive the same context, so both see one screen reader and
        // element.
        condition = condition.Optimize(conditionContext);

        var cond = factory.From(condition, conditionContext);

        // ANDing with the tree walker's condition keeps matches within the walker's filtered view.
        if (additionalFilter)
        {
            var filterCond = screenReader.GetTreeWalker().Condition;
            cond = factory.And(new UIAutomationCondition[] { filterCond, cond });
        }
        return cond;
    }
}
