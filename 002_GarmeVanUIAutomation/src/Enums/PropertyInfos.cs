/*
 * Builds a registry of typed property descriptors, with one public static field per PropertyIds
 * member, each pairing the id with the value type it is declared to carry. When the class is first
 * used, all field initializers run, then the static constructor walks the public static fields by
 * reflection and indexes each PropertyInfo value by its Id in a shared dictionary. FromPropertyId
 * then resolves an id to that same instance. For an id with no field, it creates a
 * PropertyInfo<object>, stores it, and returns that one instance on every later call. The
 * dictionary is the only shared state, and additions to it after initialization are serialized by
 * a lock.
 */
using Interop.UIAutomationClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace GarmeVan.UIAutomation.Enums
{
    /// <summary>
    /// Every member is static, so callers read descriptors straight from the fields, such as
    /// PropertyInfos.Name, and never need an instance.
    /// </summary>
    public class PropertyInfos
    {
        /// <summary>
        /// Maps each id to its single descriptor. It is filled from the fields below during type
        /// initialization and then grown by FromPropertyId. Every later access in this class goes
        /// through the lock in FromPropertyId.
        /// </summary>
        static readonly Dictionary<PropertyIds, PropertyInfo> cachedPropertyInfos = new Dictionary<PropertyIds, PropertyInfo>();



        /// <summary>
        /// Here the identifier is declared as an int array rather than a scalar. C# arrays compare
        /// by reference, so two values of this property are equal only if compared element by
        /// element.
        /// </summary>
        public static readonly PropertyInfo<int[]> RuntimeId = new PropertyInfo<int[]>(PropertyIds.RuntimeId);
        /// <summary>
        /// Geometry uses the integer-based System.Drawing types: Rectangle here and Point for
        /// ClickablePoint further down.
        /// </summary>
        public static readonly PropertyInfo<System.Drawing.Rectangle> BoundingRectangle = new PropertyInfo<System.Drawing.Rectangle>(PropertyIds.BoundingRectangle);
        public static readonly PropertyInfo<int> ProcessId = new PropertyInfo<int>(PropertyIds.ProcessId);
        /// <summary>
        /// Enumerated properties are declared with enum types, here ControlTypes and then
        /// LandmarkType, HeadingLevel and others below, rather than with int.
        /// </summary>
        public static readonly PropertyInfo<ControlTypes> ControlType = new PropertyInfo<ControlTypes>(PropertyIds.ControlType);
        public static readonly PropertyInfo<LandmarkType> LandmarkType = new PropertyInfo<LandmarkType>(PropertyIds.LandmarkType);
        public static readonly PropertyInfo<HeadingLevel> HeadingLevel = new PropertyInfo<HeadingLevel>(PropertyIds.HeadingLevel);
        public static readonly PropertyInfo<string> FullDescription = new PropertyInfo<string>(PropertyIds.FullDescription);
        public static readonly PropertyInfo<int> PositionInSet = new PropertyInfo<int>(PropertyIds.PositionInSet);
        public static readonly PropertyInfo<int> SizeOfSet = new PropertyInfo<int>(PropertyIds.SizeOfSet);
        public static readonly PropertyInfo<string> LocalizedLandmarkType = new PropertyInfo<string>(PropertyIds.LocalizedLandmarkType);
        public static readonly PropertyInfo<string> LocalizedControlType = new PropertyInfo<string>(PropertyIds.LocalizedControlType);
        public static readonly PropertyInfo<string> Name = new PropertyInfo<string>(PropertyIds.Name);
        public static readonly PropertyInfo<string> AcceleratorKey = new PropertyInfo<string>(PropertyIds.AcceleratorKey);
        public static readonly PropertyInfo<string> AccessKey = new PropertyInfo<string>(PropertyIds.AccessKey);
        /// <summary>
        /// Plain yes/no state of the element is declared as bool. The same applies to the many
        /// Is... and Can... fields below.
        /// </summary>
        public static readonly PropertyInfo<bool> HasKeyboardFocus = new PropertyInfo<bool>(PropertyIds.HasKeyboardFocus);
        public static readonly PropertyInfo<bool> IsKeyboardFocusable = new PropertyInfo<bool>(PropertyIds.IsKeyboardFocusable);
        public static readonly PropertyInfo<bool> IsEnabled = new PropertyInfo<bool>(PropertyIds.IsEnabled);
        public static readonly PropertyInfo<string> AutomationId = new PropertyInfo<string>(PropertyIds.AutomationId);
        public static readonly PropertyInfo<string> ClassName = new PropertyInfo<string>(PropertyIds.ClassName);
        public static readonly PropertyInfo<string> HelpText = new PropertyInfo<string>(PropertyIds.HelpText);
        public static readonly PropertyInfo<System.Drawing.Point> ClickablePoint = new PropertyInfo<System.Drawing.Point>(PropertyIds.ClickablePoint);
        /// <summary>
        /// The culture is declared as a CultureInfo object rather than a locale number or name.
        /// </summary>
        public static readonly PropertyInfo<System.Globalization.CultureInfo> Culture = new PropertyInfo<System.Globalization.CultureInfo>(PropertyIds.Culture);
        public static readonly PropertyInfo<bool> IsControlElement = new PropertyInfo<bool>(PropertyIds.IsControlElement);
        public static readonly PropertyInfo<bool> IsContentElement = new PropertyInfo<bool>(PropertyIds.IsContentElement);
        /// <summary>
        /// Properties that point at other elements are declared with UIAutomationElement, here as a
        /// single element. Multi-element ones below use either arrays or IEnumerable, so a reader
        /// must use exactly the declared type argument.
        /// </summary>
        public static readonly PropertyInfo<UIAutomationElement> LabeledBy = new PropertyInfo<UIAutomationElement>(PropertyIds.LabeledBy);
        public static readonly PropertyInfo<bool> IsPassword = new PropertyInfo<bool>(PropertyIds.IsPassword);
        /// <summary>
        /// A window handle is declared as IntPtr so it holds a pointer-sized value in both 32-bit
        /// and 64-bit processes.
        /// </summary>
        public static readonly PropertyInfo<IntPtr> NativeWindowHandle = new PropertyInfo<IntPtr>(PropertyIds.NativeWindowHandle);
        public static readonly PropertyInfo<string> ItemType = new PropertyInfo<string>(PropertyIds.ItemType);
        public static readonly PropertyInfo<bool> IsOffscreen = new PropertyInfo<bool>(PropertyIds.IsOffscreen);
        public static readonly PropertyInfo<OrientationType> Orientation = new PropertyInfo<OrientationType>(PropertyIds.Orientation);
        public static readonly PropertyInfo<string> FrameworkId = new PropertyInfo<string>(PropertyIds.FrameworkId);
        public static readonly PropertyInfo<bool> IsDialog = new PropertyInfo<bool>(PropertyIds.IsDialog);
        public static readonly PropertyInfo<bool> IsRequiredForForm = new PropertyInfo<bool>(PropertyIds.IsRequiredForForm);
        public static readonly PropertyInfo<string> ItemStatus = new PropertyInfo<string>(PropertyIds.ItemStatus);
        /// <summary>
        /// The Is...PatternAvailable flags run from here through IsWindowPatternAvailable and
        /// reappear further down. All are bool, and each names the pattern it reports on.
        /// </summary>
        public static readonly PropertyInfo<bool> IsDockPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsDockPatternAvailable);
        public static readonly PropertyInfo<bool> IsExpandCollapsePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsExpandCollapsePatternAvailable);
        public static readonly PropertyInfo<bool> IsGridItemPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsGridItemPatternAvailable);
        public static readonly PropertyInfo<bool> IsGridPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsGridPatternAvailable);
        public static readonly PropertyInfo<bool> IsInvokePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsInvokePatternAvailable);
        public static readonly PropertyInfo<bool> IsMultipleViewPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsMultipleViewPatternAvailable);
        public static readonly PropertyInfo<bool> IsRangeValuePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsRangeValuePatternAvailable);
        public static readonly PropertyInfo<bool> IsScrollPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsScrollPatternAvailable);
        public static readonly PropertyInfo<bool> IsScrollItemPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsScrollItemPatternAvailable);
        public static readonly PropertyInfo<bool> IsSelectionItemPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsSelectionItemPatternAvailable);
        public static readonly PropertyInfo<bool> IsSelectionPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsSelectionPatternAvailable);
        public static readonly PropertyInfo<bool> IsTablePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsTablePatternAvailable);
        public static readonly PropertyInfo<bool> IsTableItemPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsTableItemPatternAvailable);
        public static readonly PropertyInfo<bool> IsTextPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsTextPatternAvailable);
        public static readonly PropertyInfo<bool> IsTogglePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsTogglePatternAvailable);
        public static readonly PropertyInfo<bool> IsTransformPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsTransformPatternAvailable);
        public static readonly PropertyInfo<bool> IsValuePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsValuePatternAvailable);
        public static readonly PropertyInfo<bool> IsWindowPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsWindowPatternAvailable);
        /// <summary>
        /// Pattern properties are named as pattern name plus property name, which yields doubled
        /// words such as ValueValue or ExpandCollapseExpandCollapseState. Every field name matches
        /// the PropertyIds member it is built from.
        /// </summary>
        public static readonly PropertyInfo<string> ValueValue = new PropertyInfo<string>(PropertyIds.ValueValue);
        public static readonly PropertyInfo<bool> ValueIsReadOnly = new PropertyInfo<bool>(PropertyIds.ValueIsReadOnly);
        /// <summary>
        /// Range and scroll measurements are declared as double, unlike the int counts and indices
        /// used for sets and grids.
        /// </summary>
        public static readonly PropertyInfo<double> RangeValueValue = new PropertyInfo<double>(PropertyIds.RangeValueValue);
        public static readonly PropertyInfo<bool> RangeValueIsReadOnly = new PropertyInfo<bool>(PropertyIds.RangeValueIsReadOnly);
        public static readonly PropertyInfo<double> RangeValueMinimum = new PropertyInfo<double>(PropertyIds.RangeValueMinimum);
        public static readonly PropertyInfo<double> RangeValueMaximum = new PropertyInfo<double>(PropertyIds.RangeValueMaximum);
        public static readonly PropertyInfo<double> RangeValueLargeChange = new PropertyInfo<double>(PropertyIds.RangeValueLargeChange);
        public static readonly PropertyInfo<double> RangeValueSmallChange = new PropertyInfo<double>(PropertyIds.RangeValueSmallChange);
        public static readonly PropertyInfo<double> ScrollHorizontalScrollPercent = new PropertyInfo<double>(PropertyIds.ScrollHorizontalScrollPercent);
        public static readonly PropertyInfo<double> ScrollHorizontalViewSize = new PropertyInfo<double>(PropertyIds.ScrollHorizontalViewSize);
        public static readonly PropertyInfo<double> ScrollVerticalScrollPercent = new PropertyInfo<double>(PropertyIds.ScrollVerticalScrollPercent);
        public static readonly PropertyInfo<double> ScrollVerticalViewSize = new PropertyInfo<double>(PropertyIds.ScrollVerticalViewSize);
        public static readonly PropertyInfo<bool> ScrollHorizontallyScrollable = new PropertyInfo<bool>(PropertyIds.ScrollHorizontallyScrollable);
        public static readonly PropertyInfo<bool> ScrollVerticallyScrollable = new PropertyInfo<bool>(PropertyIds.ScrollVerticallyScrollable);
        /// <summary>
        /// The current selection is declared as an array of elements. LegacyIAccessibleSelection
        /// further down holds the same kind of data as IEnumerable, and the two forms are not
        /// interchangeable as type arguments.
        /// </summary>
        public static readonly PropertyInfo<UIAutomationElement[]> SelectionSelection = new PropertyInfo<UIAutomationElement[]>(PropertyIds.SelectionSelection);
        public static readonly PropertyInfo<bool> SelectionCanSelectMultiple = new PropertyInfo<bool>(PropertyIds.SelectionCanSelectMultiple);
        public static readonly PropertyInfo<bool> SelectionIsSelectionRequired = new PropertyInfo<bool>(PropertyIds.SelectionIsSelectionRequired);
        /// <summary>
        /// Grid sizes, positions and spans are all int.
        /// </summary>
        public static readonly PropertyInfo<int> GridRowCount = new PropertyInfo<int>(PropertyIds.GridRowCount);
        public static readonly PropertyInfo<int> GridColumnCount = new PropertyInfo<int>(PropertyIds.GridColumnCount);
        public static readonly PropertyInfo<int> GridItemRow = new PropertyInfo<int>(PropertyIds.GridItemRow);
        public static readonly PropertyInfo<int> GridItemColumn = new PropertyInfo<int>(PropertyIds.GridItemColumn);
        public static readonly PropertyInfo<int> GridItemRowSpan = new PropertyInfo<int>(PropertyIds.GridItemRowSpan);
        public static readonly PropertyInfo<int> GridItemColumnSpan = new PropertyInfo<int>(PropertyIds.GridItemColumnSpan);
        public static readonly PropertyInfo<UIAutomationElement> GridItemContainingGrid = new PropertyInfo<UIAutomationElement>(PropertyIds.GridItemContainingGrid);
        /// <summary>
        /// Dock, expand/collapse, window and toggle states in this block are enum-typed, each with
        /// its own enum.
        /// </summary>
        public static readonly PropertyInfo<DockPosition> DockDockPosition = new PropertyInfo<DockPosition>(PropertyIds.DockDockPosition);
        public static readonly PropertyInfo<ExpandCollapseState> ExpandCollapseExpandCollapseState = new PropertyInfo<ExpandCollapseState>(PropertyIds.ExpandCollapseExpandCollapseState);
        public static readonly PropertyInfo<int> MultipleViewCurrentView = new PropertyInfo<int>(PropertyIds.MultipleViewCurrentView);
        /// <summary>
        /// The supported views are a list of int view ids, declared as int[] like RuntimeId.
        /// </summary>
        public static readonly PropertyInfo<int[]> MultipleViewSupportedViews = new PropertyInfo<int[]>(PropertyIds.MultipleViewSupportedViews);
        public static readonly PropertyInfo<bool> WindowCanMaximize = new PropertyInfo<bool>(PropertyIds.WindowCanMaximize);
        public static readonly PropertyInfo<bool> WindowCanMinimize = new PropertyInfo<bool>(PropertyIds.WindowCanMinimize);
        public static readonly PropertyInfo<WindowVisualState> WindowWindowVisualState = new PropertyInfo<WindowVisualState>(PropertyIds.WindowWindowVisualState);
        public static readonly PropertyInfo<WindowInteractionState> WindowWindowInteractionState = new PropertyInfo<WindowInteractionState>(PropertyIds.WindowWindowInteractionState);
        public static readonly PropertyInfo<bool> WindowIsModal = new PropertyInfo<bool>(PropertyIds.WindowIsModal);
        public static readonly PropertyInfo<bool> WindowIsTopmost = new PropertyInfo<bool>(PropertyIds.WindowIsTopmost);
        public static readonly PropertyInfo<bool> SelectionItemIsSelected = new PropertyInfo<bool>(PropertyIds.SelectionItemIsSelected);
        public static readonly PropertyInfo<UIAutomationElement> SelectionItemSelectionContainer = new PropertyInfo<UIAutomationElement>(PropertyIds.SelectionItemSelectionContainer);
        /// <summary>
        /// Table headers, both for the whole table and for single table items, are arrays of
        /// elements.
        /// </summary>
        public static readonly PropertyInfo<UIAutomationElement[]> TableRowHeaders = new PropertyInfo<UIAutomationElement[]>(PropertyIds.TableRowHeaders);
        public static readonly PropertyInfo<UIAutomationElement[]> TableColumnHeaders = new PropertyInfo<UIAutomationElement[]>(PropertyIds.TableColumnHeaders);
        public static readonly PropertyInfo<RowOrColumnMajor> TableRowOrColumnMajor = new PropertyInfo<RowOrColumnMajor>(PropertyIds.TableRowOrColumnMajor);
        public static readonly PropertyInfo<UIAutomationElement[]> TableItemRowHeaderItems = new PropertyInfo<UIAutomationElement[]>(PropertyIds.TableItemRowHeaderItems);
        public static readonly PropertyInfo<UIAutomationElement[]> TableItemColumnHeaderItems = new PropertyInfo<UIAutomationElement[]>(PropertyIds.TableItemColumnHeaderItems);
        public static readonly PropertyInfo<ToggleState> ToggleToggleState = new PropertyInfo<ToggleState>(PropertyIds.ToggleToggleState);
        public static readonly PropertyInfo<bool> TransformCanMove = new PropertyInfo<bool>(PropertyIds.TransformCanMove);
        public static readonly PropertyInfo<bool> TransformCanResize = new PropertyInfo<bool>(PropertyIds.TransformCanResize);
        public static readonly PropertyInfo<bool> TransformCanRotate = new PropertyInfo<bool>(PropertyIds.TransformCanRotate);
        public static readonly PropertyInfo<bool> IsLegacyIAccessiblePatternAvailable = new PropertyInfo<bool>(PropertyIds.IsLegacyIAccessiblePatternAvailable);
        public static readonly PropertyInfo<int> LegacyIAccessibleChildId = new PropertyInfo<int>(PropertyIds.LegacyIAccessibleChildId);
        public static readonly PropertyInfo<string> LegacyIAccessibleName = new PropertyInfo<string>(PropertyIds.LegacyIAccessibleName);
        public static readonly PropertyInfo<string> LegacyIAccessibleValue = new PropertyInfo<string>(PropertyIds.LegacyIAccessibleValue);
        public static readonly PropertyInfo<string> LegacyIAccessibleDescription = new PropertyInfo<string>(PropertyIds.LegacyIAccessibleDescription);
        /// <summary>
        /// Role and state keep their raw int form here rather than being mapped to an enum.
        /// </summary>
        public static readonly PropertyInfo<int> LegacyIAccessibleRole = new PropertyInfo<int>(PropertyIds.LegacyIAccessibleRole);
        public static readonly PropertyInfo<int> LegacyIAccessibleState = new PropertyInfo<int>(PropertyIds.LegacyIAccessibleState);
        public static readonly PropertyInfo<string> LegacyIAccessibleHelp = new PropertyInfo<string>(PropertyIds.LegacyIAccessibleHelp);
        public static readonly PropertyInfo<string> LegacyIAccessibleKeyboardShortcut = new PropertyInfo<string>(PropertyIds.LegacyIAccessibleKeyboardShortcut);
        /// <summary>
        /// This field and ControllerFor, DescribedBy and FlowsTo are declared as IEnumerable of
        /// elements rather than as arrays.
        /// </summary>
        public static readonly PropertyInfo<IEnumerable<UIAutomationElement>> LegacyIAccessibleSelection = new PropertyInfo<IEnumerable<UIAutomationElement>>(PropertyIds.LegacyIAccessibleSelection);
        public static readonly PropertyInfo<string> LegacyIAccessibleDefaultAction = new PropertyInfo<string>(PropertyIds.LegacyIAccessibleDefaultAction);
        public static readonly PropertyInfo<string> AriaRole = new PropertyInfo<string>(PropertyIds.AriaRole);
        public static readonly PropertyInfo<string> AriaProperties = new PropertyInfo<string>(PropertyIds.AriaProperties);
        public static readonly PropertyInfo<bool> IsDataValidForForm = new PropertyInfo<bool>(PropertyIds.IsDataValidForForm);
        public static readonly PropertyInfo<IEnumerable<UIAutomationElement>> ControllerFor = new PropertyInfo<IEnumerable<UIAutomationElement>>(PropertyIds.ControllerFor);
        public static readonly PropertyInfo<IEnumerable<UIAutomationElement>> DescribedBy = new PropertyInfo<IEnumerable<UIAutomationElement>>(PropertyIds.DescribedBy);
        public static readonly PropertyInfo<IEnumerable<UIAutomationElement>> FlowsTo = new PropertyInfo<IEnumerable<UIAutomationElement>>(PropertyIds.FlowsTo);
        public static readonly PropertyInfo<string> ProviderDescription = new PropertyInfo<string>(PropertyIds.ProviderDescription);
        public static readonly PropertyInfo<bool> IsItemContainerPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsItemContainerPatternAvailable);
        public static readonly PropertyInfo<bool> IsVirtualizedItemPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsVirtualizedItemPatternAvailable);
        public static readonly PropertyInfo<bool> IsSynchronizedInputPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsSynchronizedInputPatternAvailable);
        public static readonly PropertyInfo<bool> OptimizeForVisualContent = new PropertyInfo<bool>(PropertyIds.OptimizeForVisualContent);
        public static readonly PropertyInfo<bool> IsObjectModelPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsObjectModelPatternAvailable);
        /// <summary>
        /// The annotation type is available both as an int id and, in the next field, as a string
        /// name.
        /// </summary>
        public static readonly PropertyInfo<int> AnnotationAnnotationTypeId = new PropertyInfo<int>(PropertyIds.AnnotationAnnotationTypeId);
        public static readonly PropertyInfo<string> AnnotationAnnotationTypeName = new PropertyInfo<string>(PropertyIds.AnnotationAnnotationTypeName);
        public static readonly PropertyInfo<string> AnnotationAuthor = new PropertyInfo<string>(PropertyIds.AnnotationAuthor);
        /// <summary>
        /// The only date-valued property, declared as System.DateTime.
        /// </summary>
        public static readonly PropertyInfo<System.DateTime> AnnotationDateTime = new PropertyInfo<System.DateTime>(PropertyIds.AnnotationDateTime);
        public static readonly PropertyInfo<UIAutomationElement> AnnotationTarget = new PropertyInfo<UIAutomationElement>(PropertyIds.AnnotationTarget);
        public static readonly PropertyInfo<bool> IsAnnotationPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsAnnotationPatternAvailable);
        public static readonly PropertyInfo<bool> IsTextPattern2Available = new PropertyInfo<bool>(PropertyIds.IsTextPattern2Available);
        public static readonly PropertyInfo<int> StylesStyleId = new PropertyInfo<int>(PropertyIds.StylesStyleId);
        public static readonly PropertyInfo<string> StylesStyleName = new PropertyInfo<string>(PropertyIds.StylesStyleName);
        /// <summary>
        /// Both style colors, this one and StylesFillPatternColor, are declared as
        /// System.Drawing.Color rather than int.
        /// </summary>
        public static readonly PropertyInfo<System.Drawing.Color> StylesFillColor = new PropertyInfo<System.Drawing.Color>(PropertyIds.StylesFillColor);
        public static readonly PropertyInfo<string> StylesFillPatternStyle = new PropertyInfo<string>(PropertyIds.StylesFillPatternStyle);
        public static readonly PropertyInfo<string> StylesShape = new PropertyInfo<string>(PropertyIds.StylesShape);
        public static readonly PropertyInfo<System.Drawing.Color> StylesFillPatternColor = new PropertyInfo<System.Drawing.Color>(PropertyIds.StylesFillPatternColor);
        public static readonly PropertyInfo<string> StylesExtendedProperties = new PropertyInfo<string>(PropertyIds.StylesExtendedProperties);
        public static readonly PropertyInfo<bool> IsStylesPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsStylesPatternAvailable);
        public static readonly PropertyInfo<bool> IsSpreadsheetPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsSpreadsheetPatternAvailable);
        public static readonly PropertyInfo<string> SpreadsheetItemFormula = new PropertyInfo<string>(PropertyIds.SpreadsheetItemFormula);
        /// <summary>
        /// Spreadsheet annotations come as parallel lists: element objects here and int type ids in
        /// the next field.
        /// </summary>
        public static readonly PropertyInfo<UIAutomationElement[]> SpreadsheetItemAnnotationObjects = new PropertyInfo<UIAutomationElement[]>(PropertyIds.SpreadsheetItemAnnotationObjects);
        public static readonly PropertyInfo<int[]> SpreadsheetItemAnnotationTypes = new PropertyInfo<int[]>(PropertyIds.SpreadsheetItemAnnotationTypes);
        public static readonly PropertyInfo<bool> IsSpreadsheetItemPatternAvailable = new PropertyInfo<bool>(PropertyIds.IsSpreadsheetItemPatternAvailable);
        public static readonly PropertyInfo<bool> Transform2CanZoom = new PropertyInfo<bool>(PropertyIds.Transform2CanZoom);
        public static readonly PropertyInfo<bool> IsTransformPattern2Available = new PropertyInfo<bool>(PropertyIds.IsTransformPattern2Available);
        /// <summary>
        /// The static constructor registers any new public static descriptor field added among
        /// these without further code, as long as its id differs from every other field's.
        /// </summary>
        public static readonly PropertyInfo<LiveSetting> LiveSetting = new PropertyInfo<LiveSetting>(PropertyIds.LiveSetting);

        /// <summary>
        /// Runs once, after every field initializer above, so each field already holds its
        /// descriptor when read here. The runtime lets no other thread use the class before this
        /// finishes, which is why no lock is taken.
        /// </summary>
        static PropertyInfos()
        {
            // Used as a filter so that only fields whose declared type can be assigned to
            // PropertyInfo are registered. The private dictionary is not returned by this
            // public-only query at all.
            var propertyInfoType = typeof(PropertyInfo);
            foreach(var field in typeof(PropertyInfos).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if(propertyInfoType.IsAssignableFrom(field.FieldType))
                {
                    // Null is passed because the field is static; the cast holds because the
                    // filter admitted only assignable types.
                    var propertyInfo = (PropertyInfo)field.GetValue(null);
                    // Dictionary.Add throws on a repeated key. If two fields were built with the
                    // same PropertyIds value, type initialization would fail and the whole class
                    // would be unusable, so each id must appear in one field only.
                    cachedPropertyInfos.Add(propertyInfo.Id, propertyInfo);
                }
            }
        }

        /// <summary>
        /// Returns the same descriptor object for a given id on every call. For PropertyIds.Name it
        /// returns the instance held in the Name field. For an id with no field, the first call
        /// creates and stores a descriptor that later calls return.
        /// </summary>
        public static PropertyInfo FromPropertyId(PropertyIds propertyId)
        {
            // The lock covers both the lookup and the add below. Without it, two threads asking
            // for the same unknown id could both miss, and the second Add would throw on the
            // duplicate key, or concurrent writes could corrupt the dictionary.
            lock (cachedPropertyInfos)
            {
                if (cachedPropertyInfos.TryGetValue(propertyId, out var value))
                    return value;
                
                // No declared type is known for this id, so the fallback descriptor carries
                // object.
                var propertyInfo = new PropertyInfo<object>(propertyId);

                cachedPropertyInfos.Add(propertyId, propertyInfo);

                return propertyInfo;
            }
        }
    }

}
