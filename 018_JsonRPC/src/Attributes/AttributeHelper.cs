/*
 * Extension helpers that look up an attribute on a member or type and, when it is missing there,
 * fall back to the interfaces the type implements. GetCustomAttributeDeep matches interface
 * members by name and member kind. The three type-level variants differ in the order they scan
 * interfaces (reversed or as returned) and in whether they return the first hit or every hit. Each
 * helper consults the member's or type's own attributes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JsonRPC.Attributes
{
    public static class AttributeHelper
    {
        public static TAttribute GetCustomAttributeDeep<TAttribute>(this MemberInfo that)
            where TAttribute : Attribute
        {
            var result = that.GetCustomAttribute<TAttribute>();
            // A member with no declaring type has no interfaces to search, so a miss at this point
            // ends the lookup with null.
            if (result != null || that.DeclaringType == null)
                return result;

            foreach (var tInterface in that.DeclaringType.GetInterfaces().Reverse())
            {
                // Matching is by name only, so for overloaded methods this returns the first
                // same-named interface member that carries the attribute.
                foreach (var memInfo in tInterface.GetMember(that.Name))
                {
                    if (memInfo.MemberType == that.MemberType)
                    {
                        result = memInfo.GetCustomAttribute<TAttribute>();
                        if (result != null)
                            return result;
                    }
                }
            }

            return null;
        }

        internal static TAttribute GetCustomAttributeEx<TAttribute>(this Type that)
            where TAttribute : Attribute
        {
            var result = that.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>().FirstOrDefault();
            if (result == null)
            {
                result = that.GetInterfaces()
                    .Reverse()
                    .SelectMany(x => x.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>())
                    .FirstOrDefault();
            }

            return result;
        }

        internal static TAttribute FindCustomAttributesDeep<TAttribute>(this Type that)
            where TAttribute : Attribute
        {
            var result = that.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>().FirstOrDefault();
            if (result == null)
            {
                result = that.GetInterfaces()
                    .SelectMany(x => x.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>())
                    .FirstOrDefault();
            }

            return result;
        }

        internal static IEnumerable<TAttribute> GetCustomAttributesEx<TAttribute>(this Type that)
            where TAttribute : Attribute
        {
            // For an interface, only its own attributes are returned; the interfaces it extends
            // are not searched.
            if (that.IsInterface)
                return that.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>();

            return that.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>()
                .Concat(
                    that.GetInterfaces()
                        .Reverse()
                        .SelectMany(x => x.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>()));
        }
    }
}
