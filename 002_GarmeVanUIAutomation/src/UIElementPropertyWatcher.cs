/*
 * Forwards changes to the watched element's own properties, limited to the ids in
 * PropertiesToWatch, as PropertyChanged events. It passes needsRootElement false, so the base
 * class subscribes directly on Element with TreeScope.Element and the optional CacheRequest.
 */
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Events;
using GarmeVan.UIAutomation.EventHandler;
using System;
using System.Threading;
using GarmeVan.UIAutomation.TreeWalker;

namespace GarmeVan.UIAutomation
{
    public class UIElementPropertyWatcher : UIElementEventWatcher
    {
        private PropertyIds[] propertiesToWatch;

        public event UIElementPropertyChangedEventHandler PropertyChanged;

        public UIElementPropertyWatcher(UIAutomation automation, SynchronizationContext synchronizationContext, UIAutomationTreeWalkerBase treeWalker = null, UIAutomationCacheRequest cacheRequest = null, PropertyIds[] propertiesToWatch = null)
            : base(automation, synchronizationContext, false, treeWalker, cacheRequest)
        {
            PropertiesToWatch = propertiesToWatch;
        }

        public PropertyIds[] PropertiesToWatch
        {
            get { return propertiesToWatch; }
            // Null becomes an empty array. A new list only takes effect at the next registration,
            // which happens when Element is set to a different element.
            set { propertiesToWatch = value ?? Array.Empty<PropertyIds>(); }
        }

        protected override IDisposable OnRegisterEvent()
        {
            // This runs from the base setter after Element has been assigned a non-null value.
            return Element.AddPropertyChangedEventHandler(OnPropertyChanged, propertiesToWatch, TreeScope.Element, CacheRequest);
        }

        private void OnPropertyChanged(UIAutomationElement sender, PropertyIds propertyId, object value)
        {
            PropertyChanged?.Invoke(sender, propertyId, value);
        }
    }
}
