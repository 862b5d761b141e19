/*
 * Wraps the native UI Automation COM object and forwards element lookup, condition and
 * cache-request building, tree walkers and event registration to it, with most members marked for
 * RPC. Native results are wrapped through From factories or walker constructors, and this instance
 * is passed along so elements and walkers stay tied to it. Lookups that take an optional cache
 * request call the plain native method when it is null and the BuildCache variant otherwise. Event
 * registration wraps a listener in a handler, calls Ensure on it, adds it natively through
 * WithSynchronizationContext, and returns a handle whose callback removes it with the same
 * element, handler and context.
 */
using JsonRPC;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.EventHandler;
using GarmeVan.UIAutomation.Events;
using GarmeVan.UIAutomation.TreeWalker;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Interop.UIAutomationClient;
using GarmeVan.UIAutomation.Enums;
using TreeScope = GarmeVan.UIAutomation.Enums.TreeScope;
using PropertyConditionFlags = GarmeVan.UIAutomation.Enums.PropertyConditionFlags;


namespace GarmeVan.UIAutomation
{
    [RPC("garmeVan.uiAutomation")]
    public class UIAutomation : ComWrapper<IUIAutomation>
    {
        /// <summary>
        /// Each call creates a new CUIAutomation8Class COM instance and hands it, with a factory
        /// for its wrapper, to the inherited Get helper.
        /// </summary>
        public static UIAutomation Create()
        {
            var comObject = new CUIAutomation8Class();
            return Get(comObject, () => new UIAutomation(comObject));
        }

        /// <summary>
        /// Private, so code outside this class obtains instances only through Create.
        /// </summary>
        private UIAutomation(IUIAutomation nativeElement) : base(nativeElement)
        {
        }

        [RPC]
        internal UIAutomationCacheRequest RawEmptyCacheRequest
        {
            get
            {
                // Builds a new cache request on every get, filtered by the native raw view
                // condition and with no properties or patterns added.
                return CreateCacheRequest(UIAutomationCondition.From(ComObject.RawViewCondition));
            }
        }

        /// <summary>
        /// Pass-throughs of the native sentinel values, read from the COM object on every access.
        /// </summary>
        public object ReservedNotSupportedValue => ComObject.ReservedNotSupportedValue;
        public object ReservedMixedAttributeValue => ComObject.ReservedMixedAttributeValue;

        [RPC]
        public bool CompareElements(UIAutomationElement el1, UIAutomationElement el2)
        {
            // Null handling is done here before the native call: two nulls compare equal, exactly
            // one null compares unequal, so (null, x) gives false without touching COM.
            if (el1 == null && el2 == null)
                return true;

            if (el1 == null || el2 == null)
                return false;

            // The native call returns an int; only 1 is treated as equal, any other value gives
            // false.
            return ComObject.CompareElements(el1.GetComObject(), el2.GetComObject()) == 1;
        }

        [RPC]
        public bool CompareRuntimeIds(int[] runtimeId1, int[] runtimeId2)
        {
            // Both arrays go to the native call unchanged, and as in CompareElements only a result
            // of 1 maps to true.
            return ComObject.CompareRuntimeIds(runtimeId1, runtimeId2) == 1;
        }
        
        [RPC]
        public UIAutomationElement GetRootElement(UIAutomationCacheRequest cacheRequest = null)
        {
            // Without a cache request the plain native call is used; with one, the BuildCache
            // variant fetches the requested properties along with the element.
            if (cacheRequest == null)
                return UIAutomationElement.From(ComObject.GetRootElement(), this);

            return UIAutomationElement.From(ComObject.GetRootElementBuildCache(cacheRequest.GetComObject()), this);
        }
        
        [RPC]
        public UIAutomationElement ElementFromHandle(IntPtr hwnd, UIAutomationCacheRequest cacheRequest = null)
        {
            // Same cache-request branching as GetRootElement, keyed on a window handle.
            if (cacheRequest == null)
                return UIAutomationElement.From(ComObject.ElementFromHandle(hwnd), this);

            return UIAutomationElement.From(ComObject.ElementFromHandleBuildCache(hwnd, cacheRequest.GetComObject()), this);
        }

        [RPC]
        public UIAutomationElement ElementFromPoint(Point point, UIAutomationCacheRequest cacheRequest = null)
        {
            // The System.Drawing point is converted with ToPoint before each native call, in both
            // branches.
            if (cacheRequest == null)
                return UIAutomationElement.From(ComObject.ElementFromPoint(point.ToPoint()), this);

            return UIAutomationElement.From(ComObject.ElementFromPointBuildCache(point.ToPoint(), cacheRequest.GetComObject()), this);
        }

        [RPC]
        public UIAutomationElement StableElementFromPoint(Point point, UIAutomationTreeWalkerBase treeWalker, UIAutomationCacheRequest cacheRequest = null, CancellationToken cancellationToken = default)
        {
            // Samples the element under the point and normalizes it with the given walker, then
            // keeps resampling until two consecutive samples are equal; for samples A, B, B it
            // returns B. A null sample (nothing found or normalized away) ends the loop and null
            // is returned.
            var element = ElementFromPoint(point, cacheRequest)?.Normalize(treeWalker, cacheRequest);
            while (element != null)
            {
                // If the element under the point keeps changing the loop has no other exit, so the
                // token is the way to stop it; cancellation throws OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();

                var pointedElement = ElementFromPoint(point, cacheRequest)?.Normalize(treeWalker, cacheRequest);
                // Uses object.Equals(a, b), so the comparison follows whatever equality
                // UIAutomationElement defines; element is non-null here, and a null pointedElement
                // gives false and then ends the loop.
                if (Equals(element, pointedElement))
                    break;

                element = pointedElement;
            }

            return element;
        }

        [RPC]
        public UIAutomationElement GetFocusedElement(UIAutomationCacheRequest cacheRequest = null)
        {
            // Same cache-request branching as the other lookups, for the element that currently
            // has focus.
            if (cacheRequest == null)
                return UIAutomationElement.From(ComObject.GetFocusedElement(), this);

            return UIAutomationElement.From(ComObject.GetFocusedElementBuildCache(cacheRequest.GetComObject()), this);
        }

        [RPC]
        public UIAutomationCacheRequest CreateCacheRequest(UIAutomationCondition treeCondition, PropertyIds[] propertyIds = null, PatternIds[] patternIds = null)
        {
            // A null treeCondition leaves the native request's default tree filter in place.
            var result = UIAutomationCacheRequest.From(ComObject.CreateCacheRequest());

            if (treeCondition != null)
                result.TreeFilter = treeCondition;

            // Each add is wrapped on its own and failures are discarded, so bad ids are skipped
            // and the rest still added; for ids [valid, invalid, valid] the request ends up with
            // two entries.
            if (propertyIds != null)
                foreach (var propertyId in propertyIds)
                    try { result.AddProperty(propertyId); } catch { }

            if (patternIds != null)
                foreach (var patternId in patternIds)
                    try { result.AddPattern(patternId); } catch { }
            
            return result;
        }

        [RPC]
        public UIAutomationCondition CreateTrueCondition()
        {
            return UIAutomationCondition.From(ComObject.CreateTrueCondition());
        }

        [RPC]
        public UIAutomationCondition CreateFalseCondition()
        {
            return UIAutomationCondition.From(ComObject.CreateFalseCondition());
        }

        [RPC]
        public UIAutomationCondition CreatePropertyCondition(PropertyIds propertyId, object value)
        {
            // The value goes to the native call as given, with no narrowing, unlike
            // CreatePropertyConditionEx.
            return UIAutomationCondition.From(ComObject.CreatePropertyCondition((int)propertyId, value));
        }

        [RPC]
        public UIAutomationCondition CreatePropertyConditionEx(PropertyIds propertyId, object value, PropertyConditionFlags flags)
        {
            // A boxed long is narrowed to int before reaching the native call; other value types
            // pass through untouched.
            if (value is long l)
                value = (int)l;

            try
            {
                return UIAutomationCondition.From(ComObject.CreatePropertyConditionEx((int)propertyId, value, (Interop.UIAutomationClient.PropertyConditionFlags)flags));
            }
            catch (ArgumentException)
            {
                // Replaces the native ArgumentException with one whose message names the property
                // id and the value with its runtime type, for example "Name: 5 (System.Int32)", or
                // "null" for a null value; the original exception is not kept as inner exception.
                throw new ArgumentException($"{propertyId}: {(value == null ? "null" : $"{value} ({value.GetType().FullName})")}");
            }
        }

        [RPC]
        public UIAutomationCondition CreateAndCondition(UIAutomationCondition condition1, UIAutomationCondition condition2)
        {
            // Both conditions are passed to the native call through GetComObject.
            return UIAutomationCondition.From(ComObject.CreateAndCondition(condition1.GetComObject(), condition2.GetComObject()));
        }

        [RPC]
        public UIAutomationCondition CreateAndConditionFromArray(UIAutomationCondition[] conditions)
        {
            // The array is projected in order through GetComObjectInternal into an array of native
            // conditions before the native call.
            return UIAutomationCondition.From(ComObject.CreateAndConditionFromArray(conditions.Select(c => c.GetComObjectInternal()).ToArray()));
        }

        [RPC]
        public UIAutomationCondition CreateOrCondition(UIAutomationCondition condition1, UIAutomationCondition condition2)
        {
            return UIAutomationCondition.From(ComObject.CreateOrCondition(condition1.GetComObject(), condition2.GetComObject()));
        }

        [RPC]
        public UIAutomationCondition CreateOrConditionFromArray(UIAutomationCondition[] conditions)
        {
            // Same projection as CreateAndConditionFromArray, combined with OR.
            return UIAutomationCondition.From(ComObject.CreateOrConditionFromArray(conditions.Select(c => c.GetComObjectInternal()).ToArray()));
        }

        [RPC]
        public UIAutomationCondition CreateNotCondition(UIAutomationCondition condition)
        {
            return UIAutomationCondition.From(ComObject.CreateNotCondition(condition.GetComObject()));
        }

        [RPC]
        public void RemoveAllEventHandlers()
        {
            // Clears native registrations directly; RegisteredEventHandles returned earlier still
            // hold their removal callbacks.
            ComObject.RemoveAllEventHandlers();
        }

        public IUIAutomationProxyFactoryEntry CreateProxyFactoryEntry(IUIAutomationProxyFactory factory)
        {
            // Not marked for RPC and returns the native entry type without wrapping.
            return ComObject.CreateProxyFactoryEntry(factory);
        }
        
        [RPC]
        public string GetPropertyProgrammaticName(PropertyIds property)
        {
            // The enum is cast to its int id for the native lookup; the pattern variant below does
            // the same.
            return ComObject.GetPropertyProgrammaticName((int) property);
        }
        
        [RPC]
        public string GetPatternProgrammaticName(PatternIds pattern)
        {
            return ComObject.GetPatternProgrammaticName((int) pattern);
        }

        public void PollForPotentialSupportedPatterns(UIAutomationElement pElement, out PatternIds[] patternIds, out string[] patternNames)
        {
            // The native int ids are cast one by one to PatternIds in the same order, so ids and
            // names stay aligned by index; names are passed through unchanged.
            ComObject.PollForPotentialSupportedPatterns(pElement.GetComObject(), out var ids, out patternNames);
            patternIds = ids.Select(x => (PatternIds) x).ToArray();
        }

        public void PollForPotentialSupportedProperties(UIAutomationElement pElement, out PropertyIds[] propertyIds, out string[] propertyNames)
        {
            ComObject.PollForPotentialSupportedProperties(pElement.GetComObject(), out var ids, out propertyNames);
            // Same conversion as the pattern variant, into PropertyIds.
            propertyIds = ids.Select(x => (PropertyIds) x).ToArray();
        }
        
        [RPC]
        public int CheckNotSupported(object value)
        {
            // Returns the native int result unchanged, unlike the Compare methods, which map it to
            // bool.
            return ComObject.CheckNotSupported(value);
        }

        public UIAutomationElement ElementFromIAccessible(IAccessible accessible, int childId)
        {
            // Wraps the element the native call derives from the IAccessible and child id; the
            // BuildCache variant below also takes a cache request.
            return UIAutomationElement.From(ComObject.ElementFromIAccessible(accessible, childId), this);
        }

        public UIAutomationElement ElementFromIAccessibleBuildCache(IAccessible accessible, int childId, UIAutomationCacheRequest cacheRequest)
        {
            return UIAutomationElement.From(ComObject.ElementFromIAccessibleBuildCache(accessible, childId,cacheRequest.GetComObject()), this);
        }

        [RPC]
        public UIAutomationTreeWalker CreateTreeWalker(UIAutomationCondition condition)
        {
            // Wraps the native walker for the given condition together with this instance.
            return new UIAutomationTreeWalker(ComObject.CreateTreeWalker(condition.GetComObject()), this);
        }
        
        /// <summary>
        /// Each get constructs a new wrapper around the native walker; the control and content view
        /// walkers below follow the same pattern.
        /// </summary>
        [RPC(CacheType.Static)]
        public UIAutomationTreeWalkerBase RawViewWalker => new UIAutomationTreeWalker(ComObject.RawViewWalker, this);

        [RPC(CacheType.Static)]
        public UIAutomationTreeWalkerBase ControlViewWalker => new UIAutomationTreeWalker(ComObject.ControlViewWalker, this);

        [RPC(CacheType.Static)]
        public UIAutomationTreeWalkerBase ContentViewWalker => new UIAutomationTreeWalker(ComObject.ContentViewWalker, this);

        /// <summary>
        /// Reads Safe from a walker newly built by RawViewWalker on every access; the other Safe
        /// walkers do likewise for their views.
        /// </summary>
        [RPC(CacheType.Static)]
        public UIAutomationTreeWalkerBase SafeRawViewWalker => RawViewWalker.Safe;
        
        [RPC(CacheType.Static)]
        public UIAutomationTreeWalkerBase SafeControlViewWalker => ControlViewWalker.Safe;

        [RPC(CacheType.Static)]
        public UIAutomationTreeWalkerBase SafeContentViewWalker => ContentViewWalker.Safe;

        public UIAutomationFocusChangedEventHandler.RegisteredEventHandle AddFocusChangedEventHandler(UIAutomationFocusChangedEventHandler.EventHandler listener, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            // Wraps the bare listener in a handler bound to this instance and defers to the
            // handler overload; the other listener overloads follow this pattern.
            var eventHandler = new UIAutomationFocusChangedEventHandler(listener, this);
            return AddFocusChangedEventHandler(eventHandler, cacheRequest, synchronizationContext);
        }

        public UIAutomationFocusChangedEventHandler.RegisteredEventHandle AddFocusChangedEventHandler(UIAutomationFocusChangedEventHandler eventHandler, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            // Called on the handler with this instance before registration.
            eventHandler.Ensure(this);

            // Any exception from the native add is swallowed by WithSynchronizationContext, so a
            // handle is returned whether or not the registration took effect.
            WithSynchronizationContext(() =>
                       ComObject.AddFocusChangedEventHandler(cacheRequest.GetComObject(), eventHandler),
                       synchronizationContext);

            // The removal callback captures the same handler and synchronization context, so
            // removal is dispatched the same way the add was.
            return new UIAutomationFocusChangedEventHandler.RegisteredEventHandle(eventHandler,
                () => RemoveFocusChangedEventHandler(eventHandler, synchronizationContext));
        }

        /// <summary>
        /// Removal runs through WithSynchronizationContext as well, so it is posted when a context
        /// is given and its failures are discarded.
        /// </summary>
        public void RemoveFocusChangedEventHandler(UIAutomationFocusChangedEventHandler focusChangedHandler, SynchronizationContext synchronizationContext = null)
        {
            WithSynchronizationContext(() =>
                ComObject.RemoveFocusChangedEventHandler(focusChangedHandler),
                synchronizationContext);
        }

        public UIAutomationPropertyChangedEventHandler.RegisteredEventHandle AddPropertyChangedEventHandler(
            UIAutomationElement element, UIAutomationPropertyChangedEventHandler.EventHandler listener,
            PropertyIds[] propertyIds, TreeScope treeScope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            var eventHandler = new UIAutomationPropertyChangedEventHandler(listener, this);
            return AddPropertyChangedEventHandler(element, eventHandler, propertyIds, treeScope, cacheRequest,
                synchronizationContext);
        }

        public UIAutomationPropertyChangedEventHandler.RegisteredEventHandle AddPropertyChangedEventHandler(
            UIAutomationElement element, UIAutomationPropertyChangedEventHandler eventHandler,
            PropertyIds[] propertyIds, TreeScope treeScope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            eventHandler.Ensure(this);

            // The property ids are converted to ints inside the action, so a null propertyIds
            // fails there and is swallowed like a failing native call.
            WithSynchronizationContext(() =>
                ComObject.AddPropertyChangedEventHandler(element.GetComObject(), (Interop.UIAutomationClient.TreeScope)treeScope, cacheRequest.GetComObject(),
                    eventHandler, propertyIds.Select(e => (int) e).ToArray()),
                synchronizationContext);

            // The callback remembers the element as well, since native removal of property
            // handlers needs it.
            return new UIAutomationPropertyChangedEventHandler.RegisteredEventHandle(eventHandler,
                () => RemovePropertyChangedEventHandler(element, eventHandler, synchronizationContext));
        }

        public void RemovePropertyChangedEventHandler(UIAutomationElement element,
            UIAutomationPropertyChangedEventHandler eventHandler, SynchronizationContext synchronizationContext = null)
        {
            WithSynchronizationContext(() =>
                    ComObject.RemovePropertyChangedEventHandler(element.GetComObject(), eventHandler),
                synchronizationContext);
        }

        public UIAutomationEventHandler.RegisteredEventHandle AddAutomationEventHandler(EventIds eventId,
            UIAutomationElement element, UIAutomationEventHandler.EventHandler listener,
            TreeScope treeScope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            var eventHandler = new UIAutomationEventHandler(listener, this);
            return AddAutomationEventHandler(eventId, element, eventHandler, treeScope, cacheRequest, synchronizationContext);
        }

        public UIAutomationEventHandler.RegisteredEventHandle AddAutomationEventHandler(EventIds eventId,
            UIAutomationElement element, UIAutomationEventHandler eventHandler, TreeScope treeScope = TreeScope.Element,
            UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            eventHandler.Ensure(this);

            WithSynchronizationContext(() =>
                ComObject.AddAutomationEventHandler((int)eventId, element.GetComObject(), (Interop.UIAutomationClient.TreeScope)treeScope, cacheRequest.GetComObject(), eventHandler),
                synchronizationContext);

            // The callback captures the event id and element, both needed for native removal.
            return new UIAutomationEventHandler.RegisteredEventHandle(eventHandler,
                () => RemoveAutomationEventHandler(eventId, element, eventHandler, synchronizationContext));
        }

        public void RemoveAutomationEventHandler(EventIds eventId, UIAutomationElement element, UIAutomationEventHandler eventHandler, SynchronizationContext synchronizationContext = null)
        {
            WithSynchronizationContext(() =>
                    ComObject.RemoveAutomationEventHandler((int)eventId, element.GetComObject(), eventHandler),
                synchronizationContext);
        }

        public UIAutomationStructureChangedEventHandler.RegisteredEventHandle AddStructureChangedEventHandler(UIAutomationElement element, UIAutomationStructureChangedEventHandler.EventHandler listener, TreeScope scope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            var eventHandler = new UIAutomationStructureChangedEventHandler(listener, this);
            return AddStructureChangedEventHandler(element, eventHandler, scope, cacheRequest, synchronizationContext);
        }

        public UIAutomationStructureChangedEventHandler.RegisteredEventHandle AddStructureChangedEventHandler(UIAutomationElement element, UIAutomationStructureChangedEventHandler eventHandler, TreeScope scope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null, SynchronizationContext synchronizationContext = null)
        {
            // Same sequence as the other handler overloads: bind the handler, add natively with
            // the cast tree scope, then return a handle that removes it from the same element.
            eventHandler.Ensure(this);

            WithSynchronizationContext(() =>
                    ComObject.AddStructureChangedEventHandler(element.GetComObject(), (Interop.UIAutomationClient.TreeScope)scope, cacheRequest.GetComObject(), eventHandler),
                synchronizationContext);

            return new UIAutomationStructureChangedEventHandler.RegisteredEventHandle(eventHandler,
                () => RemoveStructureChangedEventHandler(element, eventHandler, synchronizationContext));
        }

        public void RemoveStructureChangedEventHandler(UIAutomationElement element, UIAutomationStructureChangedEventHandler handler, SynchronizationContext synchronizationContext = null)
        {
            WithSynchronizationContext(() =>
                    ComObject.RemoveStructureChangedEventHandler(element.GetComObject(), handler),
                synchronizationContext);
        }
        
        #region Helper

        /// <summary>
        /// Runs a native add or remove and discards every exception. Without a context the action
        /// runs synchronously on the calling thread before this method returns.
        /// </summary>
        private void WithSynchronizationContext(Action action, SynchronizationContext synchronizationContext)
        {
            if (synchronizationContext == null)
            {
                try
                {
                    action();
                }
                catch
                {
                    // ignored
                }

                return;
            }

            try
            {
                // With a context the action is only queued, so this method returns before it runs;
                // callers that get a handle back cannot assume the native registration has
                // happened yet. Failures in Post itself and in the queued action are both
                // discarded.
                synchronizationContext.Post(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch
                    {
                        // ignored
                    }
                }, null);
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
