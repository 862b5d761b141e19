/*
 * Builds a ConditionContext for a condition from the screen reader's automation instance, starting
 * at the given element and carrying its current and focused elements.
 */
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;

internal static class ConditionContextFactory
{
    public static ConditionContext From(this GarmeVan.ScreenReader.ScreenReader a_sr, Condition a_c, UIAutomationElement a_e)
    {
        return new ConditionContext(a_sr.uiAutomation, a_c)
        {
            StartElement = a_e,
            CurrentElement = a_sr.CurrentElement,
            FocusedElement = a_sr.FocusedElement
        };
    }
}
