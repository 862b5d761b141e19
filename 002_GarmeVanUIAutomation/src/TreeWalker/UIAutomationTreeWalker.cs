/*
 * Wraps the native UI Automation tree walker so that navigation takes and returns
 * UIAutomationElement wrappers. The abstract base holds the native walker and the UIAutomation
 * instance used to wrap every element it returns. UIAutomationTreeWalker calls the native walker
 * directly. Its Safe property produces a UISafeAutomationTreeWalker, which forwards each
 * navigation call to the original walker and turns any exception into a null result. Every
 * navigation method takes an optional cache request: without one it calls the plain native method,
 * and with one it calls the BuildCache variant, so the returned element arrives with the cache
 * that request describes.
 */
using Interop.UIAutomationClient;
using JsonRPC;
using GarmeVan.UIAutomation.Conditions;
using System;

namespace GarmeVan.UIAutomation.TreeWalker
{
    public class UIAutomationTreeWalker : UIAutomationTreeWalkerBase
    {
        public UIAutomationTreeWalker(IUIAutomationTreeWalker nativeTreeWalker, UIAutomation automation) : base(nativeTreeWalker, automation)
        {
        }

        /// <summary>
        /// Each read creates a new wrapper around this walker and the same native object. The
        /// wrapper is not kept, so two reads are different instances.
        /// </summary>
        public override UIAutomationTreeWalkerBase Safe => new UISafeAutomationTreeWalker(this, ComObject, Automation);

        /// <summary>
        /// Both wrappers are unwrapped to their COM objects with ComWrapperExtension.GetComObject
        /// before the native call, and the native result is wrapped again with this walker's
        /// Automation. The five methods below follow the same two-branch shape.
        /// </summary>
        public override UIAutomationElement? GetParentElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            if (cacheRequest is null)
                return UIAutomationElement.From(ComObject.GetParentElement(ComWrapperExtension.GetComObject<IUIAutomationElement>(element)), Automation);
            // With a cache request, the BuildCache variant fetches the parent and fills its cache
            // in the same native call, so cached reads on the result need no extra fetch.
            return UIAutomationElement.From(ComObject.GetParentElementBuildCache(ComWrapperExtension.GetComObject<IUIAutomationElement>(element), ComWrapperExtension.GetComObject<IUIAutomationCacheRequest>(cacheRequest)), Automation);
        }

        public override UIAutomationElement? GetFirstChildElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            if (cacheRequest is null)
                return UIAutomationElement.From(ComObject.GetFirstChildElement(ComWrapperExtension.GetComObject<IUIAutomationElement>(element)), Automation);
            return UIAutomationElement.From(ComObject.GetFirstChildElementBuildCache(ComWrapperExtension.GetComObject<IUIAutomationElement>(element), ComWrapperExtension.GetComObject<IUIAutomationCacheRequest>(cacheRequest)), Automation);
        }

        public override UIAutomationElement? GetLastChildElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            if (cacheRequest is null)
                return UIAutomationElement.From(ComObject.GetLastChildElement(ComWrapperExtension.GetComObject<IUIAutomationElement>(element)), Automation);
            return UIAutomationElement.From(ComObject.GetLastChildElementBuildCache(ComWrapperExtension.GetComObject<IUIAutomationElement>(element), ComWrapperExtension.GetComObject<IUIAutomationCacheRequest>(cacheRequest)), Automation);
        }

        public override UIAutomationElement? GetNextSiblingElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            if (cacheRequest is null)
                return UIAutomationElement.From(ComObject.GetNextSiblingElement(ComWrapperExtension.GetComObject<IUIAutomationElement>(element)), Automation);
            return UIAutomationElement.From(ComObject.GetNextSiblingElementBuildCache(ComWrapperExtension.GetComObject<IUIAutomationElement>(element), ComWrapperExtension.GetComObject<IUIAutomationCacheRequest>(cacheRequest)), Automation);
        }

        public override UIAutomationElement? GetPreviousSiblingElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            if (cacheRequest is null)
                return UIAutomationElement.From(ComObject.GetPreviousSiblingElement(ComWrapperExtension.GetComObject<IUIAutomationElement>(element)), Automation);
            return UIAutomationElement.From(ComObject.GetPreviousSiblingElementBuildCache(ComWrapperExtension.GetComObject<IUIAutomationElement>(element), ComWrapperExtension.GetComObject<IUIAutomationCacheRequest>(cacheRequest)), Automation);
        }

        /// <summary>
        /// Following UI Automation, this returns the nearest element at or above the given one that
        /// this walker's condition admits, which may be the element itself.
        /// </summary>
        public override UIAutomationElement? NormalizeElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            if (cacheRequest is null)
                return UIAutomationElement.From(ComObject.NormalizeElement(ComWrapperExtension.GetComObject<IUIAutomationElement>(element)), Automation);
            return UIAutomationElement.From(ComObject.NormalizeElementBuildCache(ComWrapperExtension.GetComObject<IUIAutomationElement>(element), ComWrapperExtension.GetComObject<IUIAutomationCacheRequest>(cacheRequest)), Automation);
        }
    }

    /// <summary>
    /// Common surface for both walkers. ComObject is the native walker given to the constructor,
    /// and Automation is the instance every returned element is wrapped with.
    /// </summary>
    [RPC("garmeVan.uiAutomation.uiAutomationTreeWalker")]
    public abstract class UIAutomationTreeWalkerBase : ComWrapper<IUIAutomationTreeWalker>
    {
        public readonly UIAutomation Automation;

        /// <summary>
        /// Read from the native walker on each access and wrapped by UIAutomationCondition.From.
        /// The result is nullable.
        /// </summary>
        public UIAutomationCondition? Condition => UIAutomationCondition.From(ComObject.condition);

        /// <summary>
        /// Lets callers switch to the exception-swallowing form. That form returns itself here.
        /// </summary>
        public abstract UIAutomationTreeWalkerBase Safe { get; }

        public abstract UIAutomationElement? GetParentElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null);

        public abstract UIAutomationElement? GetFirstChildElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null);

        public abstract UIAutomationElement? GetLastChildElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null);

        public abstract UIAutomationElement? GetNextSiblingElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null);

        public abstract UIAutomationElement? GetPreviousSiblingElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null);

        public abstract UIAutomationElement? NormalizeElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null);

        protected UIAutomationTreeWalkerBase(IUIAutomationTreeWalker nativeTreeWalker, UIAutomation automation) : base(nativeTreeWalker)
        {
            Automation = automation;
        }
    }

    /// <summary>
    /// A decorator whose navigation calls run the owner's implementation inside SafeCall. Its own
    /// ComObject is used only by members inherited from the base, such as Condition.
    /// </summary>
    public class UISafeAutomationTreeWalker : UIAutomationTreeWalkerBase
    {
        /// <summary>
        /// The walker that does the real work, which is the UIAutomationTreeWalker whose Safe
        /// property built this one.
        /// </summary>
        private readonly UIAutomationTreeWalkerBase owner;

        public UISafeAutomationTreeWalker(UIAutomationTreeWalkerBase owner, IUIAutomationTreeWalker walker, UIAutomation automation) : base(walker, automation)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Catches every exception, including COMException, and returns fallback. That is null for
        /// all callers here, since none passes one. A null result can therefore mean either that no
        /// such element exists or that the call failed.
        /// </summary>
        private T? SafeCall<T>(Func<T?> func, T? fallback = default)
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

        /// <summary>
        /// Returns itself, so repeated Safe reads don't stack wrappers.
        /// </summary>
        public override UIAutomationTreeWalkerBase Safe => this;

        public override UIAutomationElement? GetParentElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            // The lambda captures element and cacheRequest and passes them through unchanged. The
            // sibling, child and normalize methods below do the same.
            return SafeCall(() => owner.GetParentElement(element, cacheRequest));
        }

        public override UIAutomationElement? GetFirstChildElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            return SafeCall(() => owner.GetFirstChildElement(element, cacheRequest));
        }

        public override UIAutomationElement? GetLastChildElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            return SafeCall(() => owner.GetLastChildElement(element, cacheRequest));
        }

        public override UIAutomationElement? GetNextSiblingElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            return SafeCall(() => owner.GetNextSiblingElement(element, cacheRequest));
        }

        public override UIAutomationElement? GetPreviousSiblingElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            return SafeCall(() => owner.GetPreviousSiblingElement(element, cacheRequest));
        }

        public override UIAutomationElement? NormalizeElement(UIAutomationElement element, UIAutomationCacheRequest? cacheRequest = null)
        {
            return SafeCall(() => owner.NormalizeElement(element, cacheRequest));
        }
    }
}
