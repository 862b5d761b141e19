/*
 * Describes one automation property: its id, a CLR value type, a Property query object, and the
 * cached and current getters taken from PropertyExtraction at construction. The generic subclass
 * builds a SmartProperty of its type argument and exposes it typed. It also moves loosely typed
 * input values toward that type through ConstraintTypeValue, and Of binds the property to an
 * element as a PropertyView.
 */
using Interop.UIAutomationClient;
using GarmeVan.UIAutomation.ValueQuery;
using System;
using static GarmeVan.UIAutomation.Enums.PropertyExtraction;

namespace GarmeVan.UIAutomation.Enums
{
    public abstract class PropertyInfo
    {
        public readonly PropertyIds Id;
        public readonly Type Type;
        public readonly Property Property;
        public readonly Func<IUIAutomationElement, object> QueryCached;
        public readonly Func<IUIAutomationElement, object> QueryCurrent;

        protected PropertyInfo(PropertyIds id, Type type, Property property)
        {
            Id = id;
            Type = type;
            Property = property;
            PropertyExtractionInfo info = GetPropertyExtractionInfo(id);
            QueryCached = info.QueryCached;
            QueryCurrent = info.QueryCurrent;
        }

        /// <summary>
        /// Reuses the stored Property when it is already a Property&lt;T&gt;. Otherwise the cast
        /// throws, and a new SmartProperty&lt;T&gt; is built from its PropertyId, so each
        /// mismatched call allocates one.
        /// </summary>
        public PropertyView<T> Of<T>(UIAutomationElement element)
        {
            try
            {
                return new PropertyView<T>((ValueQuery.Property<T>)Property, element);
            }
            catch (InvalidCastException)
            {
                return new PropertyView<T>(new SmartProperty<T>(Property.PropertyId), element);
            }
        }

        public PropertyView<object> Of(UIAutomationElement element)
        {
            return Of<object>(element);
        }

        public virtual object ConstraintTypeValue(object value)
        {
            return value;
        }
    }

    public class PropertyInfo<TType> : PropertyInfo
    {
        /// <summary>
        /// Hides the base field, holding the same object typed as Property&lt;TType&gt;, which the
        /// constructor sets from base.Property.
        /// </summary>
        public readonly ValueQuery.Property<TType> Property;

        public PropertyInfo(PropertyIds id) : base(id, typeof(TType), CreateProperty(id))
        {
            Property = (ValueQuery.Property<TType>)base.Property;
        }

        public PropertyView<TType> Of(UIAutomationElement element)
        {
            return new PropertyView<TType>(Property, element);
        }

        private static ValueQuery.Property CreateProperty(PropertyIds propertyId)
        {
            return new SmartProperty<TType>(propertyId);
        }

        public override object ConstraintTypeValue(object value)
        {
            if (value is null)
                return null;
            Type valueType = value.GetType();
            if (Type == valueType)
                return value;
            // Example: for an int-based enum type and a string naming a member whose value is 2,
            // the name is parsed ignoring case and the result is int 2, not the enum. An unknown
            // name makes Enum.Parse throw.
            if (Type.IsEnum && valueType == typeof(string))
                return Convert.ChangeType(Enum.Parse(Type, (string)value, true), Enum.GetUnderlyingType(Type));
            // Example: an int 5 given for a double property becomes 5.0. Anything else passes
            // through unchanged.
            if (Type.IsPrimitive && valueType.IsPrimitive)
                return Convert.ChangeType(value, Type);
            return value;
        }
    }
}
