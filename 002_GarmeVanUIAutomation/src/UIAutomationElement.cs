/*
 * Wraps a native UI Automation element for RPC, pairing it with its owning UIAutomation instance
 * and with property and pattern accessors bound to it. Searches, tree climbs (parent, in-process
 * root, window root) and culture lookup go through tree walkers and cache requests, with the
 * automation's empty request or view walker used when none is given. Event registration is
 * forwarded to the owning automation with this element as the target. Many operations have Safe or
 * Async variants: Safe ones turn any exception into null, and Async ones run the synchronous
 * version on the thread pool. Equality checks the wrapper reference, then the shared native
 * object, and finally asks the automation to compare the two elements; hashing uses the runtime
 * id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Interop.UIAutomationClient;
using JsonRPC;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.EventHandler;
using GarmeVan.UIAutomation.Search;
using GarmeVan.UIAutomation.TreeWalker;
using GarmeVan.UIAutomation.ValueQuery;
using Point = Interop.UIAutomationClient.tagPOINT;
using Rect = Interop.UIAutomationClient.tagRECT;
using TreeScope = GarmeVan.UIAutomation.Enums.TreeScope;
using ExpandCollapseState = Interop.UIAutomationClient.ExpandCollapseState;
using UIAEnums = GarmeVan.UIAutomation.Enums;


namespace GarmeVan.UIAutomation
{
    [RPC("garmeVan.uiAutomation.uiAutomationElement")]
    [DebuggerDisplay("{debuggerDisplayElementName,nq}")]
    public class UIAutomationElement : ComWrapper<IUIAutomationElement>, IEquatable<UIAutomationElement>
    {
        /// <summary>
        /// Owning automation instance, which supplies the empty cache request, the default walkers,
        /// element comparison and event registration for this element.
        /// </summary>
        public readonly UIAutomation Automation;
        public readonly UIAutomationElementProperties Properties;
        public readonly UIAutomationElementPatterns Patterns;


        /// <summary>
        /// Hides the base From; the factory given to Get attaches the supplied automation to a
        /// newly built wrapper.
        /// </summary>
        internal static new UIAutomationElement From(IUIAutomationElement element, UIAutomation automation)
        {
            return Get(element, () => new UIAutomationElement(element, automation));
        }


        /// <summary>
        /// Borrows the automation from another element, so other must not be null when the factory
        /// runs.
        /// </summary>
        internal static new UIAutomationElement From(IUIAutomationElement element, UIAutomationElement other)
        {
            return Get(element, () => new UIAutomationElement(element, other.Automation));
        }


        /// <summary>
        /// Once IsAlive sets this to false it is never set back, so a dead element keeps reporting
        /// false without querying the native object again.
        /// </summary>
        private bool isAlive = true;


        private UIAutomationElement(IUIAutomationElement nativeElement, UIAutomation automation)
            : base(nativeElement)
        {
            Automation = automation;
            Properties = new UIAutomationElementProperties(this);
            Patterns = new UIAutomationElementPatterns(this);
        }


        #region Public Properties

        /// <summary>
        /// Read from the native element on every access; GetHashCode builds its hash from this
        /// array.
        /// </summary>
        [RPC(CacheType = CacheType.Readonly)]
        public Int32[] RuntimeId => ComObject.GetRuntimeId();

        #endregion

        #region Public Methods

        [RPC]
        public IEnumerable<UIAutomationElement> FindAll(
            UIAEnums.TreeScope treeScopeChildren,
            UIAutomationCondition condition
        )
        {
            // Casts the scope to the interop enum and wraps the native result array with
            // ToEnumerable, which is given this element's automation.
            return ComObject.FindAll((Interop.UIAutomationClient.TreeScope)treeScopeChildren, condition.GetComObject()).ToEnumerable(Automation);
        }


        [RPC]
        public bool CheckCondition(UIAutomationCondition condition)
        {
            // The native element must implement IUIAutomationElement9, or the as cast yields null
            // and the call throws. Searching with TreeScope_Element tests only this element, so a
            // non-null match means the condition holds for it.
            return (ComObject as IUIAutomationElement9).FindFirstBuildCache(
                    Interop.UIAutomationClient.TreeScope.TreeScope_Element,
                    condition.GetComObject(),
                    Automation.RawEmptyCacheRequest.GetComObject()
                ) != null;
        }


        [RPC]
        public UIAutomationElement FindFirst(
            UIAEnums.TreeScope treeScope,
            UIAEnums.TreeTraversalOptions treeTraversalOptions,
            UIAutomationCondition condition,
            UIAutomationElement root = null,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            // Falls back to the automation's empty cache request when none is given, and wraps the
            // native result with this element's automation.
            return From(
                (ComObject as IUIAutomationElement9).FindFirstWithOptionsBuildCache(
                    (Interop.UIAutomationClient.TreeScope)treeScope,
                    condition.GetComObject(),
                    (cacheRequest ?? Automation.RawEmptyCacheRequest).GetComObject(),
                    (Interop.UIAutomationClient.TreeTraversalOptions)treeTraversalOptions,
                    root.GetComObject()
                ),
                Automation
            );
        }


        [RPC]
        public UIAutomationElement GetCachedParent()
        {
            return From(ComObject.GetCachedParent(), Automation);
        }


        [RPC]
        public UIAutomationElement GetCachedParentSafe()
        {
            // Returns null if reading the cached parent throws, for example when the parent was
            // not cached.
            return Safe(() => GetCachedParent());
        }


        public UIAutomationElement GetCurrentParent(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            // Uses the automation's raw view walker when no walker is passed.
            treeWalker = treeWalker ?? Automation.RawViewWalker;
            return treeWalker.GetParentElement(this, cacheRequest);
        }


        [RPC]
        public UIAutomationElement GetCurrentParentSafe(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Safe(() => GetCurrentParent(treeWalker, cacheRequest));
        }


        [RPC]
        public UIAutomationElement GetInProcessRootElement(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null,
            UIAutomationElementSearchCallback callback = null
        )
        {
            // Climbs parents for as long as they belong to the starting element's process. The
            // callback sees each visited element before its parent is fetched, starting with this
            // element: Abort returns null, Take returns that element, and any other result keeps
            // climbing. For example, for a button (pid 100) whose parent is a pane (100), then a
            // window (100), then the desktop (another pid), the result is the window when no
            // callback takes an element earlier.
            int processId = Properties.ProcessId.Value;
            UIAutomationElement current = this;

            for (;;)
            {
                if (callback != null)
                {
                    var callbackResult = callback(current);

                    if (callbackResult == UIAutomationElementSearchCallbackResult.Abort)
                    {
                        return null;
                    }
                    else if (callbackResult == UIAutomationElementSearchCallbackResult.Take)
                    {
                        return current;
                    }
                }

                UIAutomationElement parent = current.GetCurrentParent(treeWalker, cacheRequest);

                // Stops at the top of the tree or at a process boundary; current is then the
                // highest ancestor still in the starting process.
                if (parent == null || (parent.Properties.ProcessId.Value != processId))
                {
                    break;
                }

                current = parent;
            }

            return current;
        }


        [RPC]
        public UIAutomationElement GetInProcessRootElementSafe(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null,
            UIAutomationElementSearchCallback callback = null
        )
        {
            return Safe(() => GetInProcessRootElement(treeWalker, cacheRequest, callback));
        }


        [RPC]
        public UIAutomationElement GetWindowRootElement(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            // Climbs while each parent has the same native window handle and returns the highest
            // such ancestor. If this element's handle is zero, the loop instead stops at the first
            // parent with a non-zero handle and returns that parent, or returns null when the tree
            // top is reached. So a windowless element gets its nearest windowed ancestor.
            IntPtr nativeWindowHandle = Properties.NativeWindowHandle.Value;
            UIAutomationElement current = this;

            for (;;)
            {
                UIAutomationElement parent = current.GetCurrentParent(treeWalker, cacheRequest);

                if (parent == null || (parent.Properties.NativeWindowHandle.Value != nativeWindowHandle))
                {
                    if (nativeWindowHandle == IntPtr.Zero)
                    {
                        return parent;
                    }

                    else break;
                }

                current = parent;
            }

            return current;
        }


        [RPC]
        public async Task<UIAutomationElement> GetWindowRootElementAsync(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null,
            CancellationToken cancellationToken = default
        )
        {
            // Same walk as GetWindowRootElement, with cancellation checked before each parent
            // fetch. There is no await, so the whole walk runs synchronously on the caller's
            // thread.
            IntPtr nativeWindowHandle = Properties.NativeWindowHandle.Value;
            UIAutomationElement current = this;

            while (!cancellationToken.IsCancellationRequested)
            {
                UIAutomationElement parent = current.GetCurrentParent(treeWalker, cacheRequest);

                if (parent == null || (parent.Properties.NativeWindowHandle.Value != nativeWindowHandle))
                {
                    if (nativeWindowHandle == IntPtr.Zero)
                    {
                        return parent;
                    }

                    else break;
                }

                current = parent;
            }

            // Also reached by the normal break; it throws OperationCanceledException only if
            // cancellation was requested.
            cancellationToken.ThrowIfCancellationRequested();

            return current;
        }


        [RPC]
        public UIAutomationElement GetWindowRootElementSafe(
            UIAutomationTreeWalkerBase treeWalker = null,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Safe(() => GetWindowRootElement(treeWalker, cacheRequest));
        }


        public UIAutomationElement BuildUpdatedCache(UIAutomationCacheRequest cacheRequest)
        {
            // A null request returns this element unchanged without a native call; otherwise the
            // native call yields a new element that is wrapped through From.
            if (cacheRequest == null)
            {
                return this;
            }

            return From(ComObject.BuildUpdatedCache(cacheRequest.GetComObject()), Automation);
        }


        [RPC]
        public UIAutomationElement BuildUpdatedCacheSafe(UIAutomationCacheRequest cacheRequest)
        {
            return Safe(() => BuildUpdatedCache(cacheRequest));
        }


        [RPC]
        public UIAutomationElement Normalize(UIAutomationTreeWalkerBase treeWalker, UIAutomationCacheRequest cacheRequest = null)
        {
            // Unlike GetCurrentParent, there is no default walker here, so treeWalker must be
            // supplied.
            return treeWalker.NormalizeElement(this, cacheRequest);
        }


        /// <summary>
        /// Catches every exception and returns the fallback, which is null for reference types; all
        /// Safe methods here use that default.
        /// </summary>
        private T Safe<T>(Func<T> func, T fallback = default(T))
        {
            try
            {
                return func();
            }

            catch
            {
                return fallback;
            }
        }


        #endregion

        #region IEquatable

        /// <summary>
        /// The cheap reference checks come first so that the native comparison through the
        /// automation runs only for two distinct native objects.
        /// </summary>
        [RPC]
        public bool Equals(UIAutomationElement other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(ComObject, other.ComObject))
            {
                // same native object
                return true;
            }

            return Automation.CompareElements(this, other);
        }


        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact runtime type match, so a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UIAutomationElement)obj);
        }


        /// <summary>
        /// Combines the runtime id entries starting from 17 with a multiplier of 23, and unchecked
        /// lets the arithmetic wrap on overflow. For example, the id [42, 7] gives 17*23+42 = 433,
        /// then 433*23+7 = 9966. A null native object or a null id hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                if (ComObject == null)
                {
                    return 0;
                }

                var runtimeId = RuntimeId;

                if (runtimeId == null)
                {
                    return 0;
                }

                var hashCode = 17;
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var item in runtimeId)
                {
                    hashCode = (hashCode * 23) + item.GetHashCode();
                }

                return hashCode;
            }
        }
        

        public static bool operator ==(UIAutomationElement left, UIAutomationElement right)
        {
            // The static object.Equals returns true for two nulls and false when only one side is
            // null, and otherwise calls the Equals override above.
            return Equals(left, right);
        }


        public static bool operator !=(UIAutomationElement left, UIAutomationElement right)
        {
            return !Equals(left, right);
        }


        public override string ToString()
        {
            // Lists Name and ControlType, followed by the pattern content.
            return ToString(true, null);
        }

        #endregion

        #region Debugging

        public string ToString(params PropertyIds[] propertyIds)
        {
            return ToString(true, propertyIds);
        }


        public string ToString(bool dumpContent, params PropertyIds[] propertyIds)
        {
            // A null or empty list falls back to Name and ControlType.
            if ((propertyIds == null) || (propertyIds.Length == 0))
            {
                propertyIds = new[] { PropertyIds.Name, PropertyIds.ControlType };
            }

            var builder = new StringBuilder();

            foreach (var id in propertyIds)
            {
                // Each requested property is written on its own line as [id: value], using its
                // current value.
                var property = Properties.From(id, true);
                builder.AppendLine($"[{id}: {property.CurrentValue}]");
            }

            if (dumpContent)
            {
                // Content is formatted by type: strings are quoted after trailing carriage returns
                // are removed, doubles and floats use the invariant culture, and other non-null
                // values use ToString.
                if (this.TryGetContentFromPatterns(out var patternId, out var content))
                {
                    string contentString = null;

                    if (content is string contentAsString)
                    {
                        contentString = $"'{contentAsString.TrimEnd('\r')}'";
                    }

                    else if (content is double contentAsDouble)
                    {
                        contentString = contentAsDouble.ToString(CultureInfo.InvariantCulture);
                    }

                    else if (content is float contentAsFloat)
                    {
                        contentString = contentAsFloat.ToString(CultureInfo.InvariantCulture);
                    }

                    else if (content != null)
                    {
                        contentString = content.ToString();
                    }

                    // The content is trimmed, cut at its first line feed and then to 128
                    // characters, with an ellipsis added when anything was cut. For example,
                    // "abc\ndef" becomes "abc…".
                    if (contentString != null)
                    {
                        contentString = contentString.Trim();
                        var linefeed = contentString.IndexOf('\n');
                        bool cutted = false;

                        if (linefeed >= 0)
                        {
                            contentString = contentString.Substring(0, linefeed);
                            cutted = true;
                        }

                        if (contentString.Length > 128)
                        {
                            contentString = contentString.Substring(0, 128);
                            cutted = true;
                        }

                        if (cutted)
                        {
                            contentString += "…";
                        }
                    }

                    if (!string.IsNullOrEmpty(contentString))
                    {
                        builder.AppendLine($"[[Content ({patternId}Pattern)]: {contentString}]");
                    }
                }
            }

            return builder.ToString().TrimEnd(' ', ',');
        }


        public void Dump(params PropertyIds[] propertyIds)
        {
            Dump(null, true, propertyIds);
        }


        public void Dump(string prefix, params PropertyIds[] propertyIds)
        {
            Dump(prefix, true, propertyIds);
        }

        /// <summary>
        /// Indexes propertyIds.Length directly, so the array must not be null. The default list
        /// also adds Culture, and the output goes to Trace.
        /// </summary>
        public void Dump(string prefix = null, bool dumpContent = true, params PropertyIds[] propertyIds)
        {
            if (propertyIds.Length == 0)
            {
                propertyIds = new[]
                {
                    PropertyIds.Name,
                    PropertyIds.ControlType,
                    PropertyIds.Culture
                };
            }

            var builder = new StringBuilder();

            if (string.IsNullOrEmpty(prefix))
            {
                builder.AppendLine($"{ToString(dumpContent, propertyIds)}");
            }

            else
            {
                // Replacing each line feed with a line feed and a tab indents every line of the
                // description under the prefix.
                builder.AppendLine($"{prefix}\n\t{ToString(dumpContent, propertyIds).Replace("\n", "\n\t")}");
            }

            Trace.Write(builder.ToString());
        }

        #endregion

        #region UIAutomationEventHandler

        /// <summary>
        /// All the event methods below forward to the owning automation with this element as the
        /// target, and they default to watching only this element.
        /// </summary>
        public UIAutomationPropertyChangedEventHandler.RegisteredEventHandle AddPropertyChangedEventHandler(
            UIAutomationPropertyChangedEventHandler.EventHandler listener,
            PropertyIds[] propertyIds,
            TreeScope treeScope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Automation.AddPropertyChangedEventHandler(this, listener, propertyIds, treeScope, cacheRequest);
        }


        public UIAutomationPropertyChangedEventHandler.RegisteredEventHandle AddPropertyChangedEventHandler(
            UIAutomationPropertyChangedEventHandler eventHandler,
            PropertyIds[] propertyIds,
            TreeScope treeScope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Automation.AddPropertyChangedEventHandler(this, eventHandler, propertyIds, treeScope, cacheRequest);
        }


        public void RemovePropertyChangedEventHandler(
            UIAutomationPropertyChangedEventHandler eventHandler
        )
        {
            Automation.RemovePropertyChangedEventHandler(this, eventHandler);
        }


        public UIAutomationEventHandler.RegisteredEventHandle AddAutomationEventHandler(
            EventIds eventId,
            UIAutomationEventHandler.EventHandler listener,
            TreeScope treeScope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Automation.AddAutomationEventHandler(eventId, this, listener, treeScope, cacheRequest);
        }


        public UIAutomationEventHandler.RegisteredEventHandle AddAutomationEventHandler(
            EventIds eventId,
            UIAutomationEventHandler eventHandler,
            TreeScope treeScope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Automation.AddAutomationEventHandler(eventId, this, eventHandler, treeScope, cacheRequest);
        }


        public void RemoveAutomationEventHandler(
            EventIds eventId,
            UIAutomationEventHandler eventHandler
        )
        {
            Automation.RemoveAutomationEventHandler(eventId, this, eventHandler);
        }


        public UIAutomationStructureChangedEventHandler.RegisteredEventHandle AddStructureChangedEventHandler(
            UIAutomationStructureChangedEventHandler.EventHandler listener,
            TreeScope scope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Automation.AddStructureChangedEventHandler(this, listener, scope, cacheRequest);
        }


        public UIAutomationStructureChangedEventHandler.RegisteredEventHandle AddStructureChangedEventHandler(
            UIAutomationStructureChangedEventHandler eventHandler,
            TreeScope scope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null
        )
        {
            return Automation.AddStructureChangedEventHandler(this, eventHandler, scope, cacheRequest);
        }


        public void RemoveStructureChangedEventHandler(
            UIAutomationStructureChangedEventHandler handler
        )
        {
            Automation.RemoveStructureChangedEventHandler(this, handler);
        }

        #endregion

        #region Actions

        [RPC]
        public void Focus()
        {
            // Any failure of SetFocus is ignored, so callers get no signal that focus was not set.
            try
            {
                ComObject.SetFocus();
            }

            catch
            {
            }
        }


        [RPC]
        public Task FocusAsync()
        {
            return Task.Run(() => Focus());
        }


        [RPC]
        public CultureInfo GetCulture(bool downToRoot = true, UIAutomationCacheRequest cacheRequest = null)
        {
            // Tries this element's own culture first. If that is null and downToRoot is set, it
            // climbs with the safe content view walker to the first ancestor in the same process
            // that has a culture. If neither gives one, it asks WindowHelper for the culture of
            // the element's window.
            var culture = Properties.Culture.Value;

            if (culture != null)
            {
                return culture;
            }

            if (downToRoot)
            {
                int processId = Properties.ProcessId.Value;
                var walker = Automation.SafeContentViewWalker;
                var root = this;
                UIAutomationElement parent;

                do
                {
                    parent = walker.GetParentElement(root, cacheRequest);

                    // Stops at a process boundary so that a culture from another application is
                    // never used.
                    if (parent == null || (parent.Properties.ProcessId.Value != processId))
                    {
                        break;
                    }

                    root = parent;
                    culture = root.Properties.Culture.Value;
                } while (culture == null);

                if (culture != null)
                {
                    return culture;
                }
            }

            return WindowHelper.GetCultureFromAutomationElementWindow(this);
        }


        [RPC]
        public bool IsAlive
        {
            // Queries the runtime id with default values ignored. The element is marked dead
            // permanently when the result is the automation's not-supported value, is not an int
            // array, is an empty array, or when the query throws.
            get
            {
                if (!isAlive)
                {
                    return isAlive;
                }

                try
                {
                    // UIA_RuntimeIdPropertyId, ignoring default values
                    var value = ComObject.GetCurrentPropertyValueEx(UIA_PropertyIds.UIA_RuntimeIdPropertyId, 1);

                    // Compared by reference with the automation's reserved not-supported value
                    // object.
                    if (value == Automation.GetComObjectInternal().ReservedNotSupportedValue)
                    {
                        isAlive = false;
                        return false;
                    }

                    if (value is int[] runtimeId)
                    {
                        if (runtimeId.Length == 0)
                        {
                            isAlive = false;
                            return false;
                        }

                        return true;
                    }

                    isAlive = false;
                    return false;
                }

                catch
                {
                    // element is not alive anymore
                    isAlive = false;
                    return false;
                }
            }
        }


        [RPC]
        public Task<Dictionary<UIAEnums.PropertyIds, ValueQuery.ValueQueryResult>> GetCurrentPropertyValuesAsync(UIAEnums.PropertyIds[] propertyIds, CancellationToken cancellationToken = default)
        {
            return GetPropertyValuesInternalAsync(propertyIds, false, true, cancellationToken);
        }


        [RPC]
        public Task<Dictionary<UIAEnums.PropertyIds, ValueQuery.ValueQueryResult>> GetCachedPropertyValuesAsync(UIAEnums.PropertyIds[] propertyIds, CancellationToken cancellationToken = default)
        {
            return GetPropertyValuesInternalAsync(propertyIds, true, false, cancellationToken);
        }


        [RPC]
        public Task<Dictionary<UIAEnums.PropertyIds, ValueQuery.ValueQueryResult>> GetPropertyValuesAsync(UIAEnums.PropertyIds[] propertyIds, CancellationToken cancellationToken = default)
        {
            return GetPropertyValuesInternalAsync(propertyIds, true, true, cancellationToken);
        }


        [RPC]
        public Task<Dictionary<UIAEnums.PropertyIds, ValueQuery.ValueQueryResult>> GetPropertyValuesInternalAsync(UIAEnums.PropertyIds[] propertyIds, bool useCache, bool useCurrent, CancellationToken cancellationToken = default)
        {
            // useCache and useCurrent pick which sources each property query may use: the three
            // public wrappers ask for current only, cache only, or both. The loop runs on the
            // thread pool and checks cancellation before each property. A repeated id simply
            // overwrites its earlier result.
            var queryFlags = new ValueQuery.ValueQuerySettings(useCache, useCurrent);

            return Task.Run(
                () =>
                {
                    var properties = new Dictionary<PropertyIds, ValueQuery.ValueQueryResult>();

                    foreach (var propertyId in propertyIds)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var property = Properties.From(propertyId, true).Get(queryFlags);
                        properties[propertyId] = property;
                    }

                    return properties;
                }
            );
        }


        [RPC]
        public void ScrollIntoView()
        {
            try
            {
                // A missing ScrollItem pattern is skipped through the null-conditional calls, and
                // any exception from scrolling is ignored.
                Patterns.ScrollItem?.Value?.ScrollIntoView();
            }
            catch { }
        }

        [RPC]
        public Task ScrollIntoViewAsync()
        {
            return Task.Run(() => ScrollIntoView());
        }


        [RPC]
        public bool Invoke()
        {
            try
            {
                // Any exception becomes false, so callers only learn whether some action pattern
                // was applied.
                return InvokeInternal(this);
            }

            catch (Exception)
            {
                return false;
            }
        }


        [RPC]
        public Task<bool> InvokeAsync()
        {
             return Task.Run(() => Invoke());
        }


        /// <summary>
        /// Returns false only when the element has no ExpandCollapse pattern. An explicit flag
        /// expands or collapses. Without one the state is flipped: collapsed expands, while
        /// expanded or partially expanded collapses. A leaf node is left alone but still reports
        /// true.
        /// </summary>
        private bool TryExpandCollapse(UIAutomationElement element, bool? expand = null)
        {
            var pattern = element.Patterns.ExpandCollapse?.Value;

            if (pattern == null)
            {
                return false;
            }

            if (expand.HasValue)
            {
                if (expand.Value)
                {
                    pattern.Expand();
                }

                else
                {
                    pattern.Collapse();
                }

                return true;
            }

            else
            {
                switch (pattern.CurrentExpandCollapseState)
                {
                    case ExpandCollapseState.ExpandCollapseState_Collapsed:
                        pattern.Expand();
                        break;

                    case ExpandCollapseState.ExpandCollapseState_Expanded:
                        pattern.Collapse();
                        break;

                    case ExpandCollapseState.ExpandCollapseState_PartiallyExpanded:
                        pattern.Collapse();
                        break;

                    case ExpandCollapseState.ExpandCollapseState_LeafNode:
                        break;
                }

                return true;
            }
        }


        private bool TrySelect(UIAutomationElement element)
        {
            // After selecting, it collapses the nearest element with an available expand/collapse
            // pattern, starting with this element and climbing within its process. When none has
            // the pattern, the walk returns the in-process root, and the collapse attempt then
            // returns false harmlessly. Root is null only if the walk threw.
            var pattern = element.Patterns.SelectionItem?.Value;

            if (pattern == null)
            {
                return false;
            }

            pattern.Select();

            UIAutomationElement root = element.GetInProcessRootElementSafe(callback: e =>
                (e.Properties
                    .From<bool>(PropertyIds.IsExpandCollapsePatternAvailable)
                    .Value
                ) ? UIAutomationElementSearchCallbackResult.Take : UIAutomationElementSearchCallbackResult.Continue
            );

            if (root == null)
            {
                return true;
            }

            TryExpandCollapse(root, false);

            return true;
        }


        private bool TryInvoke(UIAutomationElement element)
        {
            // Returns false when the element has no Invoke pattern, so InvokeInternal can try the
            // next action.
            var pattern = element.Patterns.Invoke?.Value;

            if (pattern == null)
            {
                return false;
            }

            pattern.Invoke();

            return true;
        }


        private bool TryToggle(UIAutomationElement element)
        {
            // Returns false when the element has no Toggle pattern; otherwise it toggles once and
            // reports true.
            var pattern = element.Patterns.Toggle?.Value;

            if (pattern == null)
            {
                return false;
            }

            pattern.Toggle();

            return true;
        }


        /// <summary>
        /// Tries the actions in a fixed order (invoke, select, expand/collapse, toggle), and the
        /// first pattern the element supports wins. For example, an element with both SelectionItem
        /// and Toggle is selected, not toggled. An exception from any step returns false.
        /// </summary>
        private bool InvokeInternal(UIAutomationElement element)
        {
            try
            {
                if (TryInvoke(element))
                {
                    return true;
                }

                if (TrySelect(element))
                {
                    return true;
                }

                if (TryExpandCollapse(element))
                {
                    return true;
                }

                if (TryToggle(element))
                {
                    return true;
                }
            }

            catch (Exception)
            {
                return false;
            }

            return false;
        }
        #endregion
    }
}
