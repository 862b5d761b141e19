/*
 * Binds a typed property to one element and adds change-event subscriptions for just that
 * property. Both AddPropertyChangedEventHandler overloads pass a one-element id array to the
 * element. RemovePropertyChangedEventHandler hands the handler back to the element to unregister
 * it.
 */
using GarmeVan.UIAutomation.EventHandler;
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.ValueQuery
{
    public class PropertyView<T> : ValueQueryableView<T, Property<T>>
    {
        public readonly Property<T> Property;

        public PropertyView(Property<T> property, UIAutomationElement element) : base(element, property) => Property = property;

        public UIAutomationPropertyChangedEventHandler.RegisteredEventHandle AddPropertyChangedEventHandler(UIAutomationPropertyChangedEventHandler.EventHandler listener, TreeScope treeScope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null)
        {
            // Only this PropertyId is watched, and the default scope covers the element alone; the
            // returned handle comes from the element's registration.
            return element.AddPropertyChangedEventHandler(listener, new PropertyIds[] { Property.PropertyId }, treeScope, cacheRequest);
        }

        public UIAutomationPropertyChangedEventHandler.RegisteredEventHandle AddPropertyChangedEventHandler(UIAutomationPropertyChangedEventHandler eventHandler, TreeScope treeScope = TreeScope.Element, UIAutomationCacheRequest cacheRequest = null)
        {
            return element.AddPropertyChangedEventHandler(eventHandler, new PropertyIds[] { Property.PropertyId }, treeScope, cacheRequest);
        }

        public void RemovePropertyChangedEventHandler(UIAutomationPropertyChangedEventHandler eventHandler)
        {
            element.RemovePropertyChangedEventHandler(eventHandler);
        }
    }
}
