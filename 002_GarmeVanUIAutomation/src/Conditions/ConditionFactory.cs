/*
 * Builds condition trees for callers through a shared instance. And and Or drop nulls and collapse
 * trivial cases, so a single condition is returned without a wrapper and an empty list becomes
 * True. The higher-level helpers are built from Property leaves combined with Not, AnyOf and
 * AllOf. Window-title, process-path and process-name nodes are returned as they are, for
 * ConditionContext to collect.
 */
using System;
using System.Diagnostics;
using System.Linq;
using JsonRPC;
using GarmeVan.UIAutomation.Enums;
using Vanara.PInvoke;

namespace GarmeVan.UIAutomation.Conditions {
    public class ConditionFactory : IConditionFactory {
        public static ConditionFactory Instance { get; } = new ConditionFactory();

        /// <summary>
        /// Sentinel value compared by NotPropertyExists. PropertyExists is built as the Not of that
        /// comparison.
        /// </summary>
        public static readonly object DoesNotExist = new object();
        
        /// <summary>
        /// IsInteractive excludes these types.
        /// </summary>
        public static readonly ControlTypes[] NonInteractiveControlTypes = {
            ControlTypes.Image,
            ControlTypes.MenuBar,
            ControlTypes.ScrollBar,
            ControlTypes.ListItem, 
            ControlTypes.List,     
            ControlTypes.ProgressBar,
            ControlTypes.StatusBar, 
            ControlTypes.Tab,      
            ControlTypes.TabItem,  
            ControlTypes.Text, 
            ControlTypes.ToolBar,
            ControlTypes.ToolTip, 
            ControlTypes.Group,
            ControlTypes.Thumb, 
            ControlTypes.DataGrid,
            ControlTypes.DataItem,
            ControlTypes.Document, 
            ControlTypes.Window, 
            ControlTypes.Pane, 
            ControlTypes.Header,
            ControlTypes.HeaderItem,
            ControlTypes.Table,
            ControlTypes.TitleBar,
            ControlTypes.Separator,
            ControlTypes.SemanticZoom,
            ControlTypes.AppBar,
            ControlTypes.Calendar,
            ControlTypes.MenuItem,
            ControlTypes.Menu,
            ControlTypes.Tree,
            ControlTypes.TreeItem
        };
        
        public static readonly ControlTypes[] InteractiveControlTypes = {
            ControlTypes.Button,
            ControlTypes.CheckBox,
            ControlTypes.ComboBox,
            ControlTypes.Edit,
            ControlTypes.RadioButton,
            ControlTypes.Slider,
            ControlTypes.Spinner,
            ControlTypes.SplitButton
        };

        public Condition AllOf(params Condition[] conditions) => And(conditions);

        public Condition NotAllOf(params Condition[] conditions) => Not(AllOf(conditions));

        /// <summary>
        /// For example, And(null, c) returns c itself, and And() or And(null) returns True.
        /// </summary>
        public Condition And(params Condition[] conditions) {
            conditions = conditions.Where(c => c != null).ToArray();
            
            if (conditions.Length == 0)
                return True();
            
            if (conditions.Length == 1)
                return conditions[0];
            
            return new Condition {
                Type = ConditionType.All,
                SubConditions = conditions
            };
        }

        public Condition AnyOf(params Condition[] conditions) => Or(conditions);

        public Condition NotAnyOf(params Condition[] conditions) => Not(AnyOf(conditions));

        public Condition Or(params Condition[] conditions) {
            conditions = conditions.Where(c => c != null).ToArray();
            
            if (conditions.Length == 0)
                return True();
            
            if (conditions.Length == 1)
                return conditions[0];
                        
            return new Condition {
                Type = ConditionType.Any,
                SubConditions = conditions
            };
        }

        /// <summary>
        /// Not(null) yields False, the negation of the True that an empty And or Or returns.
        /// </summary>
        public Condition Not(Condition condition) {
            if (condition == null)
                return False();

            return new Condition {
                Type          = ConditionType.Not,
                SubConditions = new[] {condition}
            };
        }

        public Condition True() => new Condition { Type = ConditionType.True };

        public Condition False() => new Condition { Type = ConditionType.False };

        public Condition PropertyExists(PropertyIds propertyId) => Not(NotPropertyExists(propertyId));

        public Condition NotPropertyExists(PropertyIds propertyId) => Property(propertyId, DoesNotExist);

        /// <summary>
        /// Maps the flag bits onto the PropertyInfo that EvaluateProperty reads.
        /// </summary>
        public Condition Property(PropertyIds propertyId, object value, PropertyConditionFlags flags = PropertyConditionFlags.None) {
            var propInfo = new PropertyInfo {
                IgnoreCase     = flags.HasFlag(PropertyConditionFlags.IgnoreCase),
                MatchSubstring = flags.HasFlag(PropertyConditionFlags.MatchSubstring),
                PropertyId     = propertyId,
                Value          = value
            };
            
            return new Condition {
                Type     = ConditionType.Property,
                Property = propInfo
            };
        }

        public Condition[] Properties(PropertyIds propertyId, object[] values, PropertyConditionFlags flags = PropertyConditionFlags.None) {
            return values.Select(value => Property(propertyId, value, flags)).ToArray();
        }
        
        /// <summary>
        /// Stores a PropertyValueOf selector in place of a literal Value.
        /// </summary>
        public Condition PropertyOf(PropertyIds propertyId, PropertyValueOf valueOf, PropertyConditionFlags flags = PropertyConditionFlags.None) {
            var propInfo = new PropertyInfo {
                IgnoreCase     = flags.HasFlag(PropertyConditionFlags.IgnoreCase),
                MatchSubstring = flags.HasFlag(PropertyConditionFlags.MatchSubstring),
                PropertyId     = propertyId,
                ValueOf        = valueOf
            };
            
            return new Condition {
                Type     = ConditionType.Property,
                Property = propInfo
            };
        }

        /// <summary>
        /// Uses the process id of the current JSON-RPC client when the connection can provide one,
        /// and falls back to this process's own id.
        /// </summary>
        public Condition IsFromCallingProcess() {
            var processId = JsonRPC.ClientConnection.Current as IClientConnectionProcessIdProvider;
            
            if (processId != null)
                return Property(PropertyIds.ProcessId, processId.ProcessId);
                    
            return Property(PropertyIds.ProcessId, Process.GetCurrentProcess().Id);
        }
        
        public Condition IsFromStartElementProcess() => PropertyOf(PropertyIds.ProcessId, PropertyValueOf.Start);

        /// <summary>
        /// Builds the property name from the pattern name, so PatternIds.Invoke becomes
        /// "IsInvokePatternAvailable". The parse ignores case and throws when no PropertyIds member
        /// has that name.
        /// </summary>
        public Condition HasPattern(PatternIds patternId) {
            string name = $"Is{patternId}PatternAvailable";
            
            var propertyId = (PropertyIds)Enum.Parse(typeof(PropertyIds), name, true);
            
            return Property(propertyId, true);
        }

        public Condition[] HasPatterns(params PatternIds[] patternIds) => patternIds.Select(HasPattern).ToArray();

        public Condition IsInvokable() {
            return AnyOf(HasPatterns(
                    PatternIds.Invoke,
                    PatternIds.ExpandCollapse,
                    PatternIds.Toggle,
                    PatternIds.SelectionItem
                ));
        }
        
        /// <summary>
        /// Each type is boxed into an equality leaf, and the leaves are joined with AnyOf. One type
        /// gives a single leaf, and no types gives True.
        /// </summary>
        public Condition IsControlType(params ControlTypes[] controlTypes) {
            object[] enumValues = controlTypes.Select(e => (object)e).ToArray();
            return AnyOf(Properties(PropertyIds.ControlType, enumValues));
        }

        /// <summary>
        /// With no types this becomes Not(True), which matches nothing.
        /// </summary>
        public Condition IsNotControlType(params ControlTypes[] controlTypes) {
            return Not(IsControlType(controlTypes));
        }
        
        /// <summary>
        /// IgnoreCase lower-cases only the element's role, so roles passed in lower case are the
        /// ones that can match differently cased values.
        /// </summary>
        public Condition IsAriaRole(params string[] roles) {
            object[] enumValues = roles.Select(e => (object)e).ToArray();
            return AnyOf(Properties(PropertyIds.AriaRole, enumValues, PropertyConditionFlags.IgnoreCase));
        }
        
        public Condition IsNotAriaRole(params string[] roles) {
            return Not(IsAriaRole(roles));
        }

        /// <summary>
        /// The level is stored as an int, so object.Equals matches only an element value that is a
        /// boxed int of the same number.
        /// </summary>
        public Condition IsHeadingLevel(HeadingLevel headingLevel) {
            return Property(PropertyIds.HeadingLevel, (int)headingLevel);
        }

        public Condition IsInteractive() {
            return IsNotControlType(NonInteractiveControlTypes);
        }

        /// <summary>
        /// True only for a non-empty string. "Save" fails the equality test, and Not(substring "")
        /// is false because every string contains "", so NotAnyOf gives true. An empty string
        /// matches the first leaf and gives false. A null or non-string value makes the inner Not
        /// true and also gives false.
        /// </summary>
        public Condition PropertyHasText(PropertyIds propertyId) {
            return NotAnyOf(
                Property(propertyId, ""),
                Not(Property(propertyId, "", PropertyConditionFlags.MatchSubstring))
            );
        }

        /// <summary>
        /// Test has no branch for this kind of node; ConditionContext uses it to match window
        /// titles in advance.
        /// </summary>
        public Condition IsWindowTitle(string value, bool ignoreCase, bool matchSubstring) {
            return new Condition {
                Type        = ConditionType.WindowTitle,
                WindowTitle = new StringValue { Value = value, MatchSubstring = matchSubstring, IgnoreCase = ignoreCase}
            };
        }
        
        public Condition IsProcessPath(string value) {
            return new Condition {
                Type              = ConditionType.ProcessModulePath,
                ProcessModulePath = value
            };
        }

        public Condition IsProcessName(string value) {
            return new Condition {
                Type        = ConditionType.ProcessName,
                ProcessName = value
            };
        }

        public Condition IsControl() {
            return Property(PropertyIds.IsControlElement, true);
        }

        public Condition IsContentControl() {
            return Property(PropertyIds.IsContentElement, true);
        }
        
        public Condition HasBounds() {
            return Not(Property(PropertyIds.BoundingRectangle, new [] {0.0,0.0,0.0,0.0}));
        }
    }
}
