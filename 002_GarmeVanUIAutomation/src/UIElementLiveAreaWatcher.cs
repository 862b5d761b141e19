/*
 * Forwards live-region changes from anywhere under the watched element's in-process root, adding
 * the changed element's LiveSetting to each report. The base class makes the subscription through
 * OnRegisterEvent whenever Element moves to a new root, and the supplied SynchronizationContext is
 * passed to the handler registration.
 */
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Events;
using Interop.UIAutomationClient;
using System;
using System.Threading;
using GarmeVan.UIAutomation.TreeWalker;

namespace GarmeVan.UIAutomation
{
    public class UIElementLiveAreaWatcher : UIElementEventWatcher
    {
        public event LiveAreaChangedEventHandler LiveAreaChanged;

        public UIElementLiveAreaWatcher(UIAutomation automation, SynchronizationContext synchronizationContext, UIAutomationTreeWalkerBase treeWalker = null, UIAutomationCacheRequest cacheRequest = null)
            : base(automation, synchronizationContext, true, treeWalker, cacheRequest)
        {
        }

        protected override IDisposable OnRegisterEvent()
        {
            return Automation.AddAutomationEventHandler(EventIds.LiveRegionChanged, RootElement, (sender, _) =>
            {
                OnLiveRegionChanged(sender);
            }, Enums.TreeScope.Subtree, null, SynchronizationContext);
        }

        private void OnLiveRegionChanged(UIAutomationElement sender)
        {
            // The setting is read from the sender when the event arrives. Senders set to Off are
            // dropped, and any other setting is passed on with the sender.
            var liveSetting = sender.Properties.LiveSetting.Value;

            if (liveSetting == Interop.UIAutomationClient.LiveSetting.Off)
                return;

            LiveAreaChanged?.Invoke(sender, liveSetting);
        }
    }
}
