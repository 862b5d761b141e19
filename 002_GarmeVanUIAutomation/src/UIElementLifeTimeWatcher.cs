/*
 * Reports when the watched element stops being alive, by listening for child-removal structure
 * changes under the element's in-process root. Each removal raises StructureChanged and then
 * rechecks the element. isAlive holds the last known state and is set when Element is assigned.
 * ElementIsAliveChanged fires once when that state drops from alive to not alive.
 */
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Events;
using GarmeVan.UIAutomation.EventHandler;
using Interop.UIAutomationClient;
using System;
using System.Threading;
using GarmeVan.UIAutomation.TreeWalker;

namespace GarmeVan.UIAutomation
{
    public class UIElementLifeTimeWatcher : UIElementEventWatcher
    {
        private bool isAlive;
        public event StructureChangedEventHandler StructureChanged;

        public event ElementIsAliveChangedEventHandler ElementIsAliveChanged;

        public UIElementLifeTimeWatcher(UIAutomation automation, SynchronizationContext synchronizationContext, UIAutomationTreeWalkerBase treeWalker = null, UIAutomationCacheRequest cacheRequest = null)
            : base(automation, synchronizationContext, true, treeWalker, cacheRequest)
        {
        }

        public override UIAutomationElement Element
        {
            get => base.Element;

            set
            {
                lock (SyncRoot)
                {
                    // isAlive is set before base.Element so that the check queued by the
                    // registration callbacks compares against the new element's state. A null
                    // element counts as not alive.
                    isAlive = value?.IsAlive ?? false;
                    base.Element = value;
                }
            }
        }

        protected override IDisposable OnRegisterEvent()
            => Automation.AddStructureChangedEventHandler(RootElement, OnStructureChanged, Enums.TreeScope.Subtree, null, SynchronizationContext);

        /// <summary>
        /// Both registration outcomes hand the same check to the supplied context with Post,
        /// instead of running it inline inside the setter.
        /// </summary>
        protected override void OnRegisterEventFailed() => SynchronizationContext.Post(_ => CheckElementIsAlive(), null);

        protected override void OnRegisterEventSucceeded() => SynchronizationContext.Post(_ => CheckElementIsAlive(), null);

        private void OnStructureChanged(UIAutomationElement sender, StructureChangeType changeType, int[] runtimeId)
        {
            // Change types other than the two removal types return early, without raising
            // StructureChanged or rechecking.
            if (changeType != StructureChangeType.StructureChangeType_ChildRemoved &&
                changeType != StructureChangeType.StructureChangeType_ChildrenBulkRemoved)
            {
                return;
            }

            StructureChanged?.Invoke(sender);
            CheckElementIsAlive();
        }

        private bool CheckElementIsAlive()
        {
            var wasAlive = false;
            UIAutomationElement oldElement;

            lock (SyncRoot)
            {
                oldElement = Element;
                // Example: with isAlive true and the element now reporting false, false != true
                // holds, and so does isAlive, so wasAlive is true. Clearing the flag keeps later
                // removals from raising the event again. A null Element also counts as a change
                // when isAlive was true.
                wasAlive = Element?.IsAlive != isAlive && isAlive;

                if (wasAlive)
                    isAlive = false;
            }

            // The event is raised outside the lock, with the element that was read under it.
            if (wasAlive)
                ElementIsAliveChanged?.Invoke(oldElement);

            return isAlive;
        }
    }
}
