/*
 * Maps UI Automation control pattern ids to typed query objects that fetch pattern interfaces from
 * an element, either from its cache or live. Each Pattern<T> is a ValueQueryable. Its QueryCached
 * and QueryCurrent call the element's GetCachedPattern and GetCurrentPattern, and the shared Get
 * logic tries the cache first, then the live value. A public static field holds one instance per
 * listed pattern, and the implicit conversion from PatternIds finds that instance by field name.
 * Of binds a pattern to an element as a PatternView that remembers the last successful result.
 */
using GarmeVan.UIAutomation.Enums;
using Interop.UIAutomationClient;
using System;
using System.Reflection;

namespace GarmeVan.UIAutomation.ValueQuery
{
    /// <summary>
    /// Base for pattern queries; it holds the id that is passed as an int to the COM calls, while
    /// typed access lives in Pattern&lt;T&gt;.
    /// </summary>
    public abstract class Pattern : ValueQueryable
    {
        public readonly PatternIds PatternId;
        public Pattern(PatternIds patternId)
        {
            this.PatternId = patternId;
        }

        /// <summary>
        /// A null from GetCachedPattern or GetCurrentPattern counts as a failure rather than a null
        /// success, so a cache miss lets Get go on to the live query.
        /// </summary>
        protected override bool NullResultIsFailure => true;

        protected override object QueryCached(UIAutomationElement element)
        {
            // The cached call only yields the pattern if the element was fetched with a cache
            // request that covered it; otherwise Query turns either a null or an exception into a
            // failure for the cache step.
            return element.GetComObject<IUIAutomationElement>().GetCachedPattern((int)PatternId);
        }

        protected override object QueryCurrent(UIAutomationElement element)
        {
            return element.GetComObject<IUIAutomationElement>().GetCurrentPattern((int)PatternId);
        }

        public override string ToString()
        {
            return PatternId.ToString();
        }

        /// <summary>
        /// Looks up the public static field whose name equals the enum name, so PatternIds.Invoke
        /// resolves to the Invoke field. An id without a same-named field throws ArgumentException,
        /// so each new id needs a field below.
        /// </summary>
        public static implicit operator Pattern(PatternIds patternId)
        {
            return typeof(Pattern).GetField(patternId.ToString(), BindingFlags.Static | BindingFlags.Public)?.GetValue(null) as Pattern
                ?? throw new ArgumentException(string.Format("No pattern found for {0}", patternId));
        }

        /// <summary>
        /// The cast to Pattern&lt;T&gt; throws InvalidCastException when T differs from the
        /// interface this instance was created with, e.g.
        /// Invoke.Of&lt;IUIAutomationValuePattern&gt;(element).
        /// </summary>
        public PatternView<T> Of<T>(UIAutomationElement element) where T : class
        {
            return new PatternView<T>((Pattern<T>)(ValueQueryable)this, element);
        }

        public PatternView<object> Of(UIAutomationElement element)
        {
            // Reuses this instance when it already is a Pattern<object>; otherwise it creates a
            // fresh untyped Pattern<object> with the same id, so the view returns the raw pattern
            // object.
            return new PatternView<object>((ValueQueryable)this as Pattern<object> ?? new Pattern<object>(PatternId), element);
        }

        /// <summary>
        /// There is one shared instance per pattern id, each typed with its COM interface; the
        /// implicit conversion above finds these by field name.
        /// </summary>
        public static readonly Pattern<IUIAutomationInvokePattern> Invoke = new Pattern<IUIAutomationInvokePattern>(PatternIds.Invoke);
        public static readonly Pattern<IUIAutomationSelectionPattern> Selection = new Pattern<IUIAutomationSelectionPattern>(PatternIds.Selection);
        public static readonly Pattern<IUIAutomationValuePattern> Value = new Pattern<IUIAutomationValuePattern>(PatternIds.Value);
        public static readonly Pattern<IUIAutomationRangeValuePattern> RangeValue = new Pattern<IUIAutomationRangeValuePattern>(PatternIds.RangeValue);
        public static readonly Pattern<IUIAutomationScrollPattern> Scroll = new Pattern<IUIAutomationScrollPattern>(PatternIds.Scroll);
        public static readonly Pattern<IUIAutomationExpandCollapsePattern> ExpandCollapse = new Pattern<IUIAutomationExpandCollapsePattern>(PatternIds.ExpandCollapse);
        public static readonly Pattern<IUIAutomationGridPattern> Grid = new Pattern<IUIAutomationGridPattern>(PatternIds.Grid);
        public static readonly Pattern<IUIAutomationGridItemPattern> GridItem = new Pattern<IUIAutomationGridItemPattern>(PatternIds.GridItem);
        public static readonly Pattern<IUIAutomationMultipleViewPattern> MultipleView = new Pattern<IUIAutomationMultipleViewPattern>(PatternIds.MultipleView);
        public static readonly Pattern<IUIAutomationWindowPattern> Window = new Pattern<IUIAutomationWindowPattern>(PatternIds.Window);
        public static readonly Pattern<IUIAutomationSelectionItemPattern> SelectionItem = new Pattern<IUIAutomationSelectionItemPattern>(PatternIds.SelectionItem);
        public static readonly Pattern<IUIAutomationDockPattern> Dock = new Pattern<IUIAutomationDockPattern>(PatternIds.Dock);
        public static readonly Pattern<IUIAutomationTablePattern> Table = new Pattern<IUIAutomationTablePattern>(PatternIds.Table);
        public static readonly Pattern<IUIAutomationTableItemPattern> TableItem = new Pattern<IUIAutomationTableItemPattern>(PatternIds.TableItem);
        public static readonly Pattern<IUIAutomationTextPattern> Text = new Pattern<IUIAutomationTextPattern>(PatternIds.Text);
        public static readonly Pattern<IUIAutomationTogglePattern> Toggle = new Pattern<IUIAutomationTogglePattern>(PatternIds.Toggle);
        public static readonly Pattern<IUIAutomationTransformPattern> Transform = new Pattern<IUIAutomationTransformPattern>(PatternIds.Transform);
        public static readonly Pattern<IUIAutomationScrollItemPattern> ScrollItem = new Pattern<IUIAutomationScrollItemPattern>(PatternIds.ScrollItem);
        public static readonly Pattern<IUIAutomationLegacyIAccessiblePattern> LegacyIAccessible = new Pattern<IUIAutomationLegacyIAccessiblePattern>(PatternIds.LegacyIAccessible);
        public static readonly Pattern<IUIAutomationItemContainerPattern> ItemContainer = new Pattern<IUIAutomationItemContainerPattern>(PatternIds.ItemContainer);
        public static readonly Pattern<IUIAutomationVirtualizedItemPattern> VirtualizedItem = new Pattern<IUIAutomationVirtualizedItemPattern>(PatternIds.VirtualizedItem);
        public static readonly Pattern<IUIAutomationSynchronizedInputPattern> SynchronizedInput = new Pattern<IUIAutomationSynchronizedInputPattern>(PatternIds.SynchronizedInput);
        public static readonly Pattern<IUIAutomationObjectModelPattern> ObjectModel = new Pattern<IUIAutomationObjectModelPattern>(PatternIds.ObjectModel);
        public static readonly Pattern<IUIAutomationAnnotationPattern> Annotation = new Pattern<IUIAutomationAnnotationPattern>(PatternIds.Annotation);
        public static readonly Pattern<IUIAutomationTextPattern2> Text2 = new Pattern<IUIAutomationTextPattern2>(PatternIds.Text2);
        public static readonly Pattern<IUIAutomationStylesPattern> Styles = new Pattern<IUIAutomationStylesPattern>(PatternIds.Styles);
        public static readonly Pattern<IUIAutomationSpreadsheetPattern> Spreadsheet = new Pattern<IUIAutomationSpreadsheetPattern>(PatternIds.Spreadsheet);
        public static readonly Pattern<IUIAutomationSpreadsheetItemPattern> SpreadsheetItem = new Pattern<IUIAutomationSpreadsheetItemPattern>(PatternIds.SpreadsheetItem);
        public static readonly Pattern<IUIAutomationTransformPattern2> Transform2 = new Pattern<IUIAutomationTransformPattern2>(PatternIds.Transform2);
        public static readonly Pattern<IUIAutomationTextChildPattern> TextChild = new Pattern<IUIAutomationTextChildPattern>(PatternIds.TextChild);
        public static readonly Pattern<IUIAutomationDragPattern> Drag = new Pattern<IUIAutomationDragPattern>(PatternIds.Drag);
        public static readonly Pattern<IUIAutomationDropTargetPattern> DropTarget = new Pattern<IUIAutomationDropTargetPattern>(PatternIds.DropTarget);
        public static readonly Pattern<IUIAutomationTextEditPattern> TextEdit = new Pattern<IUIAutomationTextEditPattern>(PatternIds.TextEdit);
        public static readonly Pattern<IUIAutomationCustomNavigationPattern> CustomNavigation = new Pattern<IUIAutomationCustomNavigationPattern>(PatternIds.CustomNavigation);
        public static readonly Pattern<IUIAutomationSelectionPattern2> Selection2 = new Pattern<IUIAutomationSelectionPattern2>(PatternIds.Selection2);
    }

    /// <summary>
    /// Typed pattern query whose results are cast to the COM interface T.
    /// </summary>
    public class Pattern<T> : Pattern where T : class
    {
        public Pattern(PatternIds patternId) : base(patternId)
        {
        }

        public ValueQueryResult<T> Get(UIAutomationElement element, ValueQuerySettings querySettings = null)
        {
            // Runs the base cache-then-current lookup with T fixed to the interface type; a failed
            // result has HasValue false and Value null.
            return Get<T>(element, querySettings);
        }

        protected override object ConvertFromRaw(object rawValue, UIAutomationElement element)
        {
            // Reached only when the raw object is not already a T, because Query checks that
            // first, or when T is object; a failing cast throws InvalidCastException, which Query
            // catches and reports as a failure.
            return (T)rawValue;
        }

        /// <summary>
        /// Hides the base Of so that a typed field such as Pattern.Value.Of(element) gives a
        /// PatternView&lt;IUIAutomationValuePattern&gt; rather than an untyped view.
        /// </summary>
        public new PatternView<T> Of(UIAutomationElement element)
        {
            return Of<T>(element);
        }
    }
}
