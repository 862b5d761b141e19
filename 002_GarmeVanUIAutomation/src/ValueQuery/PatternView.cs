/*
 * Binds a typed pattern to one element, exposing the remembered query results of
 * ValueQueryableView.
 */
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.ValueQuery
{
    public class PatternView<T> : ValueQueryableView<T, Pattern<T>> where T : class
    {
        public readonly Pattern<T> Pattern;

        public PatternView(Pattern<T> pattern, UIAutomationElement element) : base(element, pattern) => Pattern = pattern;
    }
}
