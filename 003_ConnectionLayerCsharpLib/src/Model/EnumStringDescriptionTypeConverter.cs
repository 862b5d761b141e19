using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Connection.Layer.Csharp.Lib.src.Model
{
    // Converts an enum to and from the text of its [Description].
    public class EnumStringDescriptionTypeConverter : EnumConverter
    {
        public EnumStringDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum enumValue)
            {
                return enumValue.StringValueOf();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                FieldInfo field = EnumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().Any(a => a.Description == text));
                if (field != null)
                {
                    return field.GetValue(null);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
