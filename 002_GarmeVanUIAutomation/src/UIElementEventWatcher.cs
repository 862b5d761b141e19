/*
 * Base class for watchers that keep one UI Automation event subscription tied to a changeable
 * Element. Setting Element to a different value calls RegisterEvents under SyncRoot.
 * RegisterEvents disposes the old handle, gets a new one from the subclass through
 * OnRegisterEvent, then calls OnRegisterEventSucceeded or OnRegisterEventFailed. Subclasses that
 * pass needsRootElement true subscribe on the element's in-process root, found with TreeWalker,
 * and keep the old subscription when that root is unchanged. SyncRoot guards element, rootElement
 * and the handle.
 */
using GarmeVan.UIAutomation.TreeWalker;
using System;
using System.Threading;

namespace GarmeVan.UIAutomation
{
    public abstract class UIElementEventWatcher
    {
        protected readonly object SyncRoot = new object();
        protected readonly SynchronizationContext SynchronizationContext;
        protected readonly UIAutomation Automation;
        protected readonly UIAutomationCacheRequest CacheRequest;
        protected readonly UIAutomationTreeWalkerBase TreeWalker;
        private readonly bool needsRootElement;
        private IDisposable eventHandle;
        private UIAutomationElement rootElement;
        private UIAutomationElement element;

        /// <summary>
        /// Element is still null when this runs, so the RegisterEvents call here only clears state.
        /// No subscription exists until Element is set. Subclass fields and constructor bodies have
        /// not run yet at this point.
        /// </summary>
        protected UIElementEventWatcher(UIAutomation automation, SynchronizationContext synchronizationContext, bool needsRootElement, UIAutomationTreeWalkerBase treeWalker = null, UIAutomationCacheRequest cacheRequest = null)
        {
            Automation = automation;
            SynchronizationContext =  synchronizationContext;
            this.needsRootElement = needsRootElement;
            TreeWalker = treeWalker;
            CacheRequest = cacheRequest;
            RegisterEvents();
        }

        /// <summary>
        /// Stays null for watchers built with needsRootElement false.
        /// </summary>
        protected UIAutomationElement RootElement
        {
            get
            {
                lock (SyncRoot)
                {
                    return rootElement;
                }
            }
        }

        public virtual UIAutomationElement Element
        {
            get
            {
                lock (SyncRoot)
                {
                    return element;
                }
            }

            set
            {
                lock (SyncRoot)
                {
                    // Setting the same element again, or one equal to it under Equals, keeps the
                    // current subscription.
                    if (Equals(element, value))
                        return;

                    element = value;
                    RegisterEvents();
                }
            }
        }

        private void RegisterEvents()
        {
            // Clearing Element disposes the subscription and forgets the root, so the watcher
            // reports nothing until a new element is set.
            if (element == null)
            {
                eventHandle?.Dispose();
                rootElement = null;
            }
            else
            {
                try
                {
                    if (needsRootElement)
                    {
                        var currentRoot = element.GetInProcessRootElement(TreeWalker, null, null);

                        // If the root is unchanged, the method returns before either callback. The
                        // existing subscription is kept, and OnRegisterEventSucceeded is not
                        // called for the new element.
                        if (rootElement == currentRoot)
                            return;

                        rootElement = currentRoot;
                    }

                    eventHandle?.Dispose();
                    eventHandle = OnRegisterEvent();
                    OnRegisterEventSucceeded();
                }
                catch
                {
                    // Any failure in the try, whether finding the root, subscribing or in the
                    // success callback, leaves no handle and no root. The next element set then
                    // starts fresh.
                    eventHandle?.Dispose();
                    eventHandle = null;
                    rootElement = null;
                    OnRegisterEventFailed();
                }
            }
        }

        protected abstract IDisposable OnRegisterEvent();

        protected virtual void OnRegisterEventSucceeded()
        {
            // we don't need to do anything here
        }

        protected virtual void OnRegisterEventFailed()
        {
            // we don't need to do anything here
        }

        public void Dispose()
        {
            eventHandle?.Dispose();
        }
    }
}
