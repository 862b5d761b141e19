/*
 * Gives a UI Automation element one typed view for each of 35 control patterns, built once in the
 * constructor and then exposed as read-only properties. Each view comes from calling Of(owner) on
 * the matching descriptor from the ValueQuery.Pattern namespace, so every view reads from the same
 * element. The non-generic From maps a PatternIds value to one of those stored views. The generic
 * From overloads build a new descriptor on each call for any pattern type.
 * PollForPotentialSupportedPatterns asks the owner's Automation object which patterns the element
 * could support, and returns an empty array if that fails.
 */
using System;
using System.Collections.Generic;
using Interop.UIAutomationClient;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;
using static GarmeVan.UIAutomation.ValueQuery.Pattern;

namespace GarmeVan.UIAutomation
{
    /// <summary>
    /// Holds no state beyond the owner and the views bound to it, so one instance serves a single
    /// element.
    /// </summary>
    public class UIAutomationElementPatterns
    {
        /// <summary>
        /// Kept after construction because the generic From overloads and
        /// PollForPotentialSupportedPatterns bind to or query this element on later calls.
        /// </summary>
        readonly UIAutomationElement owner;

        /// <summary>
        /// Every property is assigned here and nowhere else, so all 35 views exist as soon as the
        /// object does, whether or not the element supports them.
        /// </summary>
        public UIAutomationElementPatterns(UIAutomationElement owner)
        {
            this.owner = owner;
            // The names are fully qualified because this class declares properties with the same
            // names (Invoke, Selection and so on). Inside the class, an unqualified Invoke would
            // resolve to the property, not to the descriptor.
            this.Invoke = GarmeVan.UIAutomation.ValueQuery.Pattern.Invoke.Of(owner);
            this.Selection = GarmeVan.UIAutomation.ValueQuery.Pattern.Selection.Of(owner);
            this.Value = GarmeVan.UIAutomation.ValueQuery.Pattern.Value.Of(owner);
            this.RangeValue = GarmeVan.UIAutomation.ValueQuery.Pattern.RangeValue.Of(owner);
            this.Scroll = GarmeVan.UIAutomation.ValueQuery.Pattern.Scroll.Of(owner);
            this.ExpandCollapse = GarmeVan.UIAutomation.ValueQuery.Pattern.ExpandCollapse.Of(owner);
            this.Grid = GarmeVan.UIAutomation.ValueQuery.Pattern.Grid.Of(owner);
            this.GridItem = GarmeVan.UIAutomation.ValueQuery.Pattern.GridItem.Of(owner);
            this.MultipleView = GarmeVan.UIAutomation.ValueQuery.Pattern.MultipleView.Of(owner);
            this.Window = GarmeVan.UIAutomation.ValueQuery.Pattern.Window.Of(owner);
            this.SelectionItem = GarmeVan.UIAutomation.ValueQuery.Pattern.SelectionItem.Of(owner);
            this.Dock = GarmeVan.UIAutomation.ValueQuery.Pattern.Dock.Of(owner);
            this.Table = GarmeVan.UIAutomation.ValueQuery.Pattern.Table.Of(owner);
            this.TableItem = GarmeVan.UIAutomation.ValueQuery.Pattern.TableItem.Of(owner);
            this.Text = GarmeVan.UIAutomation.ValueQuery.Pattern.Text.Of(owner);
            this.Toggle = GarmeVan.UIAutomation.ValueQuery.Pattern.Toggle.Of(owner);
            this.Transform = GarmeVan.UIAutomation.ValueQuery.Pattern.Transform.Of(owner);
            this.ScrollItem = GarmeVan.UIAutomation.ValueQuery.Pattern.ScrollItem.Of(owner);
            this.LegacyIAccessible = GarmeVan.UIAutomation.ValueQuery.Pattern.LegacyIAccessible.Of(owner);
            this.ItemContainer = GarmeVan.UIAutomation.ValueQuery.Pattern.ItemContainer.Of(owner);
            this.VirtualizedItem = GarmeVan.UIAutomation.ValueQuery.Pattern.VirtualizedItem.Of(owner);
            this.SynchronizedInput = GarmeVan.UIAutomation.ValueQuery.Pattern.SynchronizedInput.Of(owner);
            this.ObjectModel = GarmeVan.UIAutomation.ValueQuery.Pattern.ObjectModel.Of(owner);
            this.Annotation = GarmeVan.UIAutomation.ValueQuery.Pattern.Annotation.Of(owner);
            this.Text2 = GarmeVan.UIAutomation.ValueQuery.Pattern.Text2.Of(owner);
            this.Styles = GarmeVan.UIAutomation.ValueQuery.Pattern.Styles.Of(owner);
            this.Spreadsheet = GarmeVan.UIAutomation.ValueQuery.Pattern.Spreadsheet.Of(owner);
            this.SpreadsheetItem = GarmeVan.UIAutomation.ValueQuery.Pattern.SpreadsheetItem.Of(owner);
            this.Transform2 = GarmeVan.UIAutomation.ValueQuery.Pattern.Transform2.Of(owner);
            this.TextChild = GarmeVan.UIAutomation.ValueQuery.Pattern.TextChild.Of(owner);
            this.Drag = GarmeVan.UIAutomation.ValueQuery.Pattern.Drag.Of(owner);
            this.DropTarget = GarmeVan.UIAutomation.ValueQuery.Pattern.DropTarget.Of(owner);
            this.TextEdit = GarmeVan.UIAutomation.ValueQuery.Pattern.TextEdit.Of(owner);
            this.CustomNavigation = GarmeVan.UIAutomation.ValueQuery.Pattern.CustomNavigation.Of(owner);
            // Selection2 is a separate view from Selection, bound to the extended interface type,
            // so the two can be queried independently.
            this.Selection2 = GarmeVan.UIAutomation.ValueQuery.Pattern.Selection2.Of(owner);
        }

        /// <summary> Observes the specified pattern of the current element if it supports it. </summary>
        /// <param name="patternId"> Identifier for the pattern. </param>
        /// <returns>
        /// The pattern descriptor, or null if the element does not support the pattern.
        /// </returns>
        public ValueQueryableView From(PatternIds patternId)
        {
            // Returns the stored instance rather than building a new one. For example, two calls
            // with PatternIds.Toggle return the same Toggle view. The result has the non-generic
            // ValueQueryableView type, so callers that need the typed interface should use the
            // property or From<T>.
            switch (patternId)
            {
                // Each case returns the property of the same name; the switch must stay in step
                // with the constructor and the property list.
                case PatternIds.Invoke:
                    return Invoke;
                case PatternIds.Selection:
                    return Selection;
                case PatternIds.Value:
                    return Value;
                case PatternIds.RangeValue:
                    return RangeValue;
                case PatternIds.Scroll:
                    return Scroll;
                case PatternIds.ExpandCollapse:
                    return ExpandCollapse;
                case PatternIds.Grid:
                    return Grid;
                case PatternIds.GridItem:
                    return GridItem;
                case PatternIds.MultipleView:
                    return MultipleView;
                case PatternIds.Window:
                    return Window;
                case PatternIds.SelectionItem:
                    return SelectionItem;
                case PatternIds.Dock:
                    return Dock;
                case PatternIds.Table:
                    return Table;
                case PatternIds.TableItem:
                    return TableItem;
                case PatternIds.Text:
                    return Text;
                case PatternIds.Toggle:
                    return Toggle;
                case PatternIds.Transform:
                    return Transform;
                case PatternIds.ScrollItem:
                    return ScrollItem;
                case PatternIds.LegacyIAccessible:
                    return LegacyIAccessible;
                case PatternIds.ItemContainer:
                    return ItemContainer;
                case PatternIds.VirtualizedItem:
                    return VirtualizedItem;
                case PatternIds.SynchronizedInput:
                    return SynchronizedInput;
                case PatternIds.ObjectModel:
                    return ObjectModel;
                case PatternIds.Annotation:
                    return Annotation;
                case PatternIds.Text2:
                    return Text2;
                case PatternIds.Styles:
                    return Styles;
                case PatternIds.Spreadsheet:
                    return Spreadsheet;
                case PatternIds.SpreadsheetItem:
                    return SpreadsheetItem;
                case PatternIds.Transform2:
                    return Transform2;
                case PatternIds.TextChild:
                    return TextChild;
                case PatternIds.Drag:
                    return Drag;
                case PatternIds.DropTarget:
                    return DropTarget;
                case PatternIds.TextEdit:
                    return TextEdit;
                case PatternIds.CustomNavigation:
                    return CustomNavigation;
                case PatternIds.Selection2:
                    return Selection2;
            }
            // Null comes back only when the id matches none of the cases above. Whether the
            // element actually supports a pattern is not checked in this method.
            return null;
        }

        /// <summary> Observes the specified pattern of T of the current element if it supports it. </summary>
        /// <typeparam name="T"> Generic type parameter. </typeparam>
        /// <param name="patternId"> Identifier for the pattern. </param>
        /// <returns> The pattern descriptor, or null if the element does not support the pattern. </returns>
        public PatternView<T> From<T>(PatternIds patternId) where T : class
        {
            // Builds a new descriptor on every call, so unlike the properties, two calls give two
            // separate views. T names the interface the view is typed to, and it must be a
            // reference type.
            var pattern = new Pattern<T>(patternId);
            return pattern.Of(owner);
        }

        /// <summary> Observes the specified pattern of T and TPatternValue of the current element if it supports it. </summary>
        /// <typeparam name="TPattern">      Type of the pattern. </typeparam>
        /// <typeparam name="TPatternValue"> Type of the pattern value. </typeparam>
        /// <param name="patternId"> Identifier for the pattern. </param>
        /// <returns> The pattern descriptor, or null if the element does not support the pattern. </returns>
        public PatternView<TPatternValue> From<TPattern, TPatternValue>(PatternIds patternId) where TPattern : Pattern<TPatternValue>
                                                                                                     where TPatternValue : class
        {
            // Activator.CreateInstance passes patternId as the only constructor argument. TPattern
            // therefore needs a public constructor that accepts a PatternIds; without one, the
            // call throws MissingMethodException at runtime rather than failing at compile time.
            var pattern = (TPattern) Activator.CreateInstance(typeof(TPattern), patternId);
            return pattern.Of(owner);
        }

        /// <summary>
        /// Returns a human readable array of patterns that this element could support in principle.
        /// Please note that UIA always returns True for IsPatternSupported() for UWP apps and
        /// only throws an exception when the pattern is used. Use this method instead to figure out
        /// the real patterns without try/catch.
        /// </summary>
        /// <returns> The potential supported patterns. </returns>
        public KeyValuePair<PatternIds, string>[] PollForPotentialSupportedPatterns()
        {
            // Filled inside the try block. If the loop throws partway, the pairs added before the
            // failure are still returned.
            var potentialPatterns = new List<KeyValuePair<PatternIds, string>>();
            try
            {
                // Both out arrays are read in parallel: index i of patternIds goes with index i of
                // patternNames. The loop bound comes from patternIds, so patternNames is assumed
                // to be at least as long.
                owner.Automation.PollForPotentialSupportedPatterns(owner, out var patternIds, out var patternNames);
                for (var i = 0; i < patternIds.Length; i++)
                {
                    // If the call returned ids 10000 and 10002 with their two names, for example,
                    // the list ends up with two pairs in that same order.
                    potentialPatterns.Add(new KeyValuePair<PatternIds, string>(patternIds[i], patternNames[i]));
                }
            }
            catch
            {
            }

            // Returns an empty array, never null, when the call fails, so callers can iterate the
            // result without a null check.
            return potentialPatterns.ToArray();
        }

        /// <summary>
        /// Get-only and set only in the constructor, so each of these properties returns the same
        /// view for as long as this object lives.
        /// </summary>
        public PatternView<IUIAutomationInvokePattern> Invoke { get; }

        public PatternView<IUIAutomationSelectionPattern> Selection { get; }
        public PatternView<IUIAutomationValuePattern> Value { get; }
        public PatternView<IUIAutomationRangeValuePattern> RangeValue { get; }

        public PatternView<IUIAutomationScrollPattern> Scroll { get; }
        public PatternView<IUIAutomationExpandCollapsePattern> ExpandCollapse { get; }
        public PatternView<IUIAutomationGridPattern> Grid { get; }
        public PatternView<IUIAutomationGridItemPattern> GridItem { get; }
        public PatternView<IUIAutomationMultipleViewPattern> MultipleView { get; }

        public PatternView<IUIAutomationWindowPattern> Window { get; }

        public PatternView<IUIAutomationSelectionItemPattern> SelectionItem { get; }

        public PatternView<IUIAutomationDockPattern> Dock { get; }

        public PatternView<IUIAutomationTablePattern> Table { get; }
        public PatternView<IUIAutomationTableItemPattern> TableItem { get; }

        /// <summary>
        /// Text and Text2 below are separate views, each bound to its own interface type
        /// (IUIAutomationTextPattern and IUIAutomationTextPattern2).
        /// </summary>
        public PatternView<IUIAutomationTextPattern> Text { get; }

        public PatternView<IUIAutomationTogglePattern> Toggle { get; }

        public PatternView<IUIAutomationTransformPattern> Transform { get; }
        
        public PatternView<IUIAutomationScrollItemPattern> ScrollItem { get; }
        /// <summary>
        /// Bound to the LegacyIAccessible interface, which is kept apart from the newer patterns so
        /// code can read it separately.
        /// </summary>
        public PatternView<IUIAutomationLegacyIAccessiblePattern> LegacyIAccessible { get; }
        public PatternView<IUIAutomationItemContainerPattern> ItemContainer { get; }
        public PatternView<IUIAutomationVirtualizedItemPattern> VirtualizedItem { get; }
        public PatternView<IUIAutomationSynchronizedInputPattern> SynchronizedInput { get; }
        public PatternView<IUIAutomationObjectModelPattern> ObjectModel { get; }
        public PatternView<IUIAutomationAnnotationPattern> Annotation { get; }
        public PatternView<IUIAutomationTextPattern2> Text2 { get; }
        public PatternView<IUIAutomationStylesPattern> Styles { get; }
        public PatternView<IUIAutomationSpreadsheetPattern> Spreadsheet { get; }
        public PatternView<IUIAutomationSpreadsheetItemPattern> SpreadsheetItem { get; }
        /// <summary>
        /// Transform2 is kept separate from Transform so callers can ask for the extended interface
        /// without affecting the base view.
        /// </summary>
        public PatternView<IUIAutomationTransformPattern2> Transform2 { get; }
        public PatternView<IUIAutomationTextChildPattern> TextChild { get; }
        public PatternView<IUIAutomationDragPattern> Drag { get; }
        public PatternView<IUIAutomationDropTargetPattern> DropTarget { get; }
        public PatternView<IUIAutomationTextEditPattern> TextEdit { get; }
        public PatternView<IUIAutomationCustomNavigationPattern> CustomNavigation { get; }
        /// <summary>
        /// Last of the 35 views; a new pattern needs a property here, an assignment in the
        /// constructor and a case in From.
        /// </summary>
        public PatternView<IUIAutomationSelectionPattern2> Selection2 { get; }
    }
}
