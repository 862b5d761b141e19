/*
 * Defines a serializable condition tree and evaluates it against UI Automation elements. Test
 * walks the tree and reads element properties at the leaves. The WindowTitles, ProcessNames,
 * ProcessModulePaths and NeededProperties getters walk the tree and collect what a search will
 * need. Optimize and EvaluatesToTrueFalse fold Not/All/Any nodes whose outcome is already fixed
 * into True or False constants. ConditionContext takes the same tree at construction and fills its
 * window and process lookup tables once, with the process tables filled before the window table.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using GarmeVan.UIAutomation.Enums;
using Vanara.PInvoke;

namespace GarmeVan.UIAutomation.Conditions {
    /// <summary>
    /// Not, All and Any read SubConditions, Property reads Property, and the last three kinds read
    /// the matching plain field of Condition.
    /// </summary>
    public enum ConditionType {
        True,
        False,
        Not,
        All,
        Any,
        Property,
        WindowTitle,
        ProcessModulePath,
        ProcessName
    }
    
    /// <summary>
    /// One node of the tree; which members matter depends on Type, and the rest stay unset.
    /// </summary>
    public class Condition {
        public string  Description;
        public string  ProcessModulePath;
        public string  ProcessName;
        public StringValue WindowTitle;

        public ConditionType Type { get; set; }
        public Condition[]   SubConditions { get; set; }
        public PropertyInfo  Property { get; set; }
        
        /// <summary>
        /// Evaluates the subtree for one element; WindowTitle, ProcessModulePath and ProcessName
        /// nodes fall to the default branch and throw NotSupportedException.
        /// </summary>
        public bool Test(UIAutomationElement element, ConditionContext context) {
            switch (Type) {
                case ConditionType.True:
                    return true;
                
                case ConditionType.False:
                    return false;

                case ConditionType.Not:
                    // A Not with no child gets null here, GetValueOrDefault turns it into false,
                    // and the node returns true.
                    bool? result = SubConditions.FirstOrDefault()?.Test(element, context);
                    return !result.GetValueOrDefault();
                
                case ConditionType.All:
                    foreach (var condition in SubConditions)
                        if (!condition.Test(element, context))
                            return false;
                    // An empty All is true.
                    return true;
                
                case ConditionType.Any:
                    foreach (var condition in SubConditions)
                        if (condition.Test(element, context))
                            return true;
                    // An empty Any is also true, which matches what ConditionFactory.Or returns
                    // for zero conditions.
                    return SubConditions.Length == 0;
                
                case ConditionType.Property:
                    return EvaluateProperty(element, context);
                
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// String values are compared as text, and every other value goes through object.Equals.
        /// </summary>
        private bool EvaluateProperty(UIAutomationElement element, ConditionContext context) {
            object value = element.Properties.From(Property.PropertyId, true).Value;
            
            string stringValue = value as string;
            if (stringValue != null) {
                // Only the element's string is lower-cased and Property.Value is used as given, so
                // with IgnoreCase an element value "OK" matches a stored "ok" but not a stored
                // "OK".
                if (Property.IgnoreCase)
                    stringValue = stringValue.ToLowerInvariant();
                
                // An empty Property.Value matches every string here, because Contains("") is true.
                if (Property.MatchSubstring)
                    return stringValue.Contains(Property.Value.ToString());

                return stringValue.Equals(Property.Value.ToString());
            }
            
            // The static object.Equals accepts a null on either side, so a missing value compares
            // equal only to a null Property.Value.
            return Equals(Property.Value, value);
        }

        [JsonIgnore]
        public PropertyIds[] NeededProperties {
            get {
                var result = new System.Collections.Generic.List<PropertyIds>();
                if (Property != null) {
                    result.Add(Property.PropertyId);
                }
                else if (SubConditions?.Length > 0) {
                    foreach (var condition in SubConditions)
                        result.AddRange(condition.NeededProperties);
                }
                return result.Distinct().ToArray();
            }
        }

        [JsonIgnore]
        public StringValue[] WindowTitles {
            get {
                var result = new System.Collections.Generic.List<StringValue>();
                if (Type == ConditionType.WindowTitle && WindowTitle != null) {
                    result.Add(WindowTitle);
                }
                else if (SubConditions?.Length > 0) {
                    foreach (var condition in SubConditions)
                        result.AddRange(condition.WindowTitles);
                }
                
                return result.Distinct().ToArray();
            }
        }
        
        [JsonIgnore]
        public string[] ProcessNames {
            get {
                var result = new System.Collections.Generic.List<string>();
                if (Type == ConditionType.ProcessName && ProcessName != null) {
                    result.Add(ProcessName);
                }
                else if (SubConditions?.Length > 0) {
                    foreach (var condition in SubConditions)
                        result.AddRange(condition.ProcessNames);
                }
                
                return result.Distinct().ToArray();
            }
        }
        
        [JsonIgnore]
        public string[] ProcessModulePaths {
            get {
                var result = new System.Collections.Generic.List<string>();
                if (Type == ConditionType.ProcessModulePath && ProcessModulePath != null) {
                    result.Add(ProcessModulePath);
                }
                else if (SubConditions?.Length > 0) {
                    foreach (var condition in SubConditions)
                        result.AddRange(condition.ProcessModulePaths);
                }
                
                return result.Distinct().ToArray();
            }
        }

        public override string ToString() {
            switch (Type) {
                case ConditionType.Property:
                    return Property.ToString();
                
                case ConditionType.Not:
                    return $"Not({SubConditions[0]})";
                
                case ConditionType.All:
                case ConditionType.Any:
                    string subConditions = string.Join(", ", SubConditions.Select(c => c.ToString()));
                    // A long child list is cut to 128 characters, so "All(" plus 128 characters
                    // plus "...)" is the longest result for this node.
                    if (subConditions.Length > 128)
                        subConditions = subConditions.Substring(0, 128) + "...";
                    return $"{Type}({subConditions})";
                
                case ConditionType.WindowTitle:
                    return $"WindowTitle({WindowTitle})";
                
                case ConditionType.ProcessModulePath:
                    return $"ProcessModulePath({ProcessModulePath})";
                
                case ConditionType.ProcessName:
                    return $"ProcessName({ProcessName})";
                
                default:
                    return Type.ToString();
            }
        }

        /// <summary>
        /// Convenience overload that drops the changed flag.
        /// </summary>
        public Condition Optimize(ConditionContext context) {
            bool _;
            return Optimize(context, out _);
        }
        
        /// <summary>
        /// Returns this when nothing could be simplified and a new or cloned node otherwise.
        /// Callers can compare changed to decide whether to run it again.
        /// </summary>
        public Condition Optimize(ConditionContext context, out bool changed) {
            changed = false;
            switch (Type) {
                case ConditionType.True:
                case ConditionType.False:
                    return this;

                case ConditionType.Not:
                case ConditionType.All:
                case ConditionType.Any: {
                    // When the whole node is decided, it is replaced by a constant that keeps the
                    // Description and has an empty child array.
                    bool? evaluated = EvaluatesToTrueFalse(context);
                    if (evaluated != null) {
                        changed = true;
                        return new Condition {
                            Type          = evaluated.Value ? ConditionType.True : ConditionType.False,
                            SubConditions = Array.Empty<Condition>(),
                            Description   = Description
                        };
                    }
                    
                    bool anySubConditionsChanged = false;
                    // Children are optimized first. Constant children are dropped: a True child
                    // leaves an All unchanged and a False child leaves an Any unchanged. Any other
                    // constant child would already have decided the node above.
                    var subConditions = SubConditions
                        .Select(c => {
                            var condition = c.Optimize(context, out bool anyChanges);
                            anySubConditionsChanged |= anyChanges;
                            return condition;
                        })
                        .Where(c => c.Type != ConditionType.True && c.Type != ConditionType.False)
                        .ToArray();
                    // The filtered array is used only when some child reported a change, so an
                    // All(True, x) whose children stayed unchanged is returned as is, with the
                    // True child still in it.
                    if (!anySubConditionsChanged)
                        return this;
                
                    // MemberwiseClone is a shallow copy, so the clone shares Property, WindowTitle
                    // and the other fields with the original; only SubConditions is replaced.
                    var result = (Condition)MemberwiseClone();
                    result.SubConditions = subConditions;
                    changed = true;
                    return result;
                }

                // Leaf kinds are never rewritten.
                default:
                    return this;
            }
        }
        
        /// <summary>
        /// Three-valued pre-evaluation. It returns true or false when the outcome does not depend
        /// on any element, and null when some leaf must still be read. Leaf kinds always give null,
        /// and the context is only passed down.
        /// </summary>
        internal bool? EvaluatesToTrueFalse(ConditionContext context) {
            if (Type == ConditionType.True)
                return true;
            
            if (Type == ConditionType.False)
                return false;
            
            if (Type == ConditionType.Not) {
                bool? evaluated = SubConditions.FirstOrDefault()?.EvaluatesToTrueFalse(context);
                if (evaluated == null)
                    return null;
                return !evaluated.Value;
            }
            
            // For example, All(True, Property) gives null because one child is unknown, while
            // All(Property, False) gives false at once.
            if (Type == ConditionType.All) {
                bool allKnown = true;
                foreach (var condition in SubConditions) {
                    bool? evaluated = condition.EvaluatesToTrueFalse(context);
                    if (evaluated == false)
                        return false;
                    allKnown &= evaluated != null;
                }
                
                if (allKnown)
                    return true;
            }
            
            // Any(False, False) goes through both children, sees that all are known and none is
            // true, and returns false. Any() with no children returns true.
            if (Type == ConditionType.Any) {
                bool allKnown = true;
                foreach (var condition in SubConditions) {
                    bool? evaluated = condition.EvaluatesToTrueFalse(context);
                    if (evaluated == true)
                        return true;
                    allKnown &= evaluated != null;
                }
                
                if (allKnown)
                    return SubConditions.Length == 0;
            }
            
            return null;
        }
    }
    
    /// <summary>
    /// Holds the automation instance and the lookup tables that were filled for one condition. The
    /// tables are filled only when a condition is passed to the constructor.
    /// </summary>
    public class ConditionContext {
        internal UIAutomation Automation;
        internal readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IntPtr>> WindowTitleToHandles = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IntPtr>>();
        internal readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>> ProcessNameToIds = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>();
        internal readonly System.Collections.Generic.Dictionary<string, int> ProcessModulePathToId = new System.Collections.Generic.Dictionary<string, int>();

        public UIAutomationElement CurrentElement { get; set; }
        public UIAutomationElement FocusedElement { get; set; }
        public UIAutomationElement StartElement { get; set; }

        public ConditionContext(UIAutomation automation, Condition condition = null) {
            Automation = automation;
            if (condition != null) {
                ExtractRequiredProcessData(condition);
                ExtractRequiredWindowData(condition);
            }
        }
        
        /// <summary>
        /// Enumerates top-level windows and files each handle under the text of the first
        /// StringValue whose Check accepts its title. A window that matches several titles is
        /// recorded once. Returning true keeps the enumeration going.
        /// </summary>
        private void ExtractRequiredWindowData(Condition condition) {
            var windowTitles = condition.WindowTitles;
            var sb = new System.Text.StringBuilder(256);
            User32.EnumWindows((hWnd, _) => {
                // Titles are read into a buffer of 256 characters.
                User32.InternalGetWindowText(hWnd, sb, sb.Capacity);
                string title = sb.ToString();
                var matchingTitle = windowTitles.FirstOrDefault(w => w.Check(title));
                if (matchingTitle != null) {
                    if (!WindowTitleToHandles.TryGetValue(matchingTitle.ToString(), out var handles)) {
                        handles = new System.Collections.Generic.List<IntPtr>();
                        WindowTitleToHandles.Add(matchingTitle.ToString(), handles);
                    }
                    handles.Add(hWnd.DangerousGetHandle());
                }
                return true;
            }, IntPtr.Zero);
        }

        /// <summary>
        /// With only process names, each name is looked up directly. When module paths are needed,
        /// every process is scanned once, and its name is recorded as well. Failures on a single
        /// process or call are swallowed, and that process is skipped.
        /// </summary>
        private void ExtractRequiredProcessData(Condition condition) {
            string[] processNames = condition.ProcessNames;
            string[] processModulePaths = condition.ProcessModulePaths;
            if (processModulePaths.Length == 0 && processNames.Length != 0) {
                foreach (string processName in processNames) {
                    try {
                        var processes = Process.GetProcessesByName(processName);
                        var processIds = new System.Collections.Generic.List<int>();
                        foreach (var process in processes) {
                            try {
                                using (process) {
                                    processIds.Add(process.Id);
                                }
                            }
                            catch {
                                // ignore
                            }
                        }
                            
                        // Names come from a Distinct array, so Add does not see the same key twice
                        // in this loop.
                        ProcessNameToIds.Add(processName, processIds);
                    }
                    catch {
                        // ignore
                    }
                }

                return;
            }
            
            if (processModulePaths.Length > 0) {
                try {
                    var processes = Process.GetProcesses();
                    foreach (var process in processes) {
                        try {
                            using (process) {
                                int processId = process.Id;
                                
                                string processName = process.ProcessName;
                                // The name is recorded before MainModule is read, so a process
                                // whose module cannot be read still shows up in ProcessNameToIds.
                                if (processNames.Contains(processName)) {
                                    if (!ProcessNameToIds.TryGetValue(processName, out var storedIds)) {
                                        storedIds = new System.Collections.Generic.List<int>();
                                        ProcessNameToIds.Add(processName, storedIds);
                                    }
                                    storedIds.Add(processId);   
                                }
            
                                // Reading MainModule can throw for a process that cannot be
                                // opened. The catch below then skips only the path for that
                                // process.
                                string processModulePath = process.MainModule.FileName;
                                if (processModulePaths.Contains(processModulePath))
                                    ProcessModulePathToId.Add(processModulePath, processId);   
                            }
                        }
                        catch {
                            // ignore
                        }
                    }
                }
                catch {
                    // ignore
                }
            }
        }
    }
}
