/*
 * Base for UI Automation property queries. The raw value is read through PropertyExtraction from
 * the element's cache or live state, and Property<T> routes any value that is not already T
 * through ConvertFromRawToT. Views bind a property to one element.
 */
using GarmeVan.UIAutomation.Enums;
using Interop.UIAutomationClient;
using System.Reflection;

namespace GarmeVan.UIAutomation.ValueQuery
{
    public abstract class Property : ValueQueryable
    {
        public readonly PropertyIds PropertyId;

        public Property(PropertyIds propertyId)
        {
            PropertyId = propertyId;
        }

        /// <summary>
        /// NullResultIsFailure is not overridden here, so a null raw value gives a successful
        /// result holding default(T), and the live query is then not tried.
        /// </summary>
        protected override object QueryCached(UIAutomationElement element)
        {
            return PropertyExtraction.QueryCached(element.GetComObject<IUIAutomationElement>(), PropertyId);
        }

        protected override object QueryCurrent(UIAutomationElement element)
        {
            return PropertyExtraction.QueryCurrent(element.GetComObject<IUIAutomationElement>(), PropertyId);
        }

        public override string ToString()
        {
            return PropertyId.ToString();
        }

        public static implicit operator Property(PropertyIds propertyId)
        {
            // Resolves a public static field named like the id. When none is found, it creates a
            // new untyped SmartProperty<object> on each call, so every id converts.
            return typeof(Property).GetField(propertyId.ToString(), BindingFlags.Static | BindingFlags.Public)?.GetValue(null) as Property
                ?? new SmartProperty<object>(propertyId);
        }

        public PropertyView<T> Of<T>(UIAutomationElement element)
        {
            // Throws InvalidCastException unless this instance is a Property<T> with the same T.
            return new PropertyView<T>((Property<T>)(ValueQueryable)this, element);
        }

        public PropertyView<object> Of(UIAutomationElement element)
        {
            return Of<object>(element);
        }
    }

    public abstract class Property<T> : Property
    {
        /// <summary>
        /// Subclasses implement this to turn a raw COM value that is not already a T into T.
        /// </summary>
        protected abstract T ConvertFromRawToT(object rawValue, UIAutomationElement element);

        protected Property(PropertyIds propertyId) : base(propertyId)
        {
        }

        protected override object ConvertFromRaw(object rawValue, UIAutomationElement element) => ConvertFromRawToT(rawValue, element);

        public ValueQueryResult<T> Get(UIAutomationElement element, ValueQuerySettings querySettings = null)
        {
            return Get<T>(element, querySettings);
        }

        public new PropertyView<T> Of(UIAutomationElement element)
        {
            return Of<T>(element);
        }
    }
}
