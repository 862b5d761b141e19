/*
 * Builds, once in the static constructor, a table that maps each PropertyIds value to a pair of
 * getters reading an element's cached or current value for that property. Reflection over the
 * element interface family maps each CachedX property, where X spells a PropertyIds member, to
 * typed getters for CachedX and CurrentX. Every enum value left unmatched gets getters that call
 * GetCachedPropertyValue or GetCurrentPropertyValue with the numeric id. GetPropertyExtractionInfo
 * hands a pair to PropertyInfo, while QueryCurrent and QueryCached do the lookup and the call in
 * one step.
 */
using Interop.UIAutomationClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GarmeVan.UIAutomation.Enums
{
    static class PropertyExtraction
    {
        /// <summary>
        /// Written only by the static constructor and its helper, and only read after that.
        /// </summary>
        private static readonly Dictionary<PropertyIds, PropertyExtractionInfo> propertyData;

        static PropertyExtraction()
        {
            propertyData = new Dictionary<PropertyIds, PropertyExtractionInfo>();
            // Order matters here. The ContainsKey check keeps the first mapping found, so a
            // property exposed on IUIAutomationElement stays bound to that interface and not to a
            // later one that repeats it.
            Type[] elementTypes = new Type[]
            {
                typeof(IUIAutomationElement),
                typeof(IUIAutomationElement2),
                typeof(IUIAutomationElement3),
                typeof(IUIAutomationElement4),
                typeof(IUIAutomationElement5),
                typeof(IUIAutomationElement6),
                typeof(IUIAutomationElement7),
                typeof(IUIAutomationElement8),
                typeof(IUIAutomationElement9),
            };

            foreach (Type type in elementTypes)
            {
                ExtractPropertiesFromType(type);
            }

            // Fills every enum value that reflection did not match. After this loop,
            // GetPropertyExtractionInfo's fallback is reached only for ids cast from values
            // outside PropertyIds. Each iteration captures its own propertyId in the lambdas.
            foreach (PropertyIds propertyId in (PropertyIds[])Enum.GetValues(typeof(PropertyIds)))
            {
                if (!propertyData.ContainsKey(propertyId))
                {
                    propertyData[propertyId] = new PropertyExtractionInfo()
                    {
                        QueryCached = element => element.GetCachedPropertyValue((int)propertyId),
                        QueryCurrent = element => element.GetCurrentPropertyValue((int)propertyId),
                    };
                }
            }
        }

        private static void ExtractPropertiesFromType(Type type)
        {
            System.Reflection.PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                // For example, a property named CachedName yields propertyName Name. It maps only
                // if PropertyIds has a member spelled exactly that way.
                if (property.Name.StartsWith("Cached"))
                {
                    string propertyName = property.Name.Substring("Cached".Length);
                    if (Enum.TryParse<PropertyIds>(propertyName, out PropertyIds propertyId))
                    {
                        if (!propertyData.ContainsKey(propertyId))
                        {
                            Type returnType = property.PropertyType;
                            // Builds Func<interface, property type> to match the getter's
                            // signature, so CreateDelegate can bind it as an open instance
                            // delegate that takes the element as its argument.
                            Type delegateType = typeof(Func<,>).MakeGenericType(type, returnType);
                            Delegate cachedGetter = Delegate.CreateDelegate(delegateType, property.GetGetMethod());
                            // Precondition: the same interface must expose a matching Current
                            // property. First throws if there is none, and that would fail type
                            // initialization.
                            Delegate currentGetter = Delegate.CreateDelegate(delegateType, properties.First(p => p.Name == "Current" + propertyName).GetGetMethod());
                            // The IsInstanceOfType check sends elements that don't implement the
                            // declaring interface to the id-based call. DynamicInvoke boxes the
                            // result and wraps any getter exception in TargetInvocationException.
                            propertyData[propertyId] = new PropertyExtractionInfo()
                            {
                                QueryCached = element => type.IsInstanceOfType(element) ? cachedGetter.DynamicInvoke(element) : element.GetCachedPropertyValue((int)propertyId),
                                QueryCurrent = element => type.IsInstanceOfType(element) ? currentGetter.DynamicInvoke(element) : element.GetCurrentPropertyValue((int)propertyId),
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the id has no entry, returns a fresh id-based pair that is not stored in the table.
        /// </summary>
        public static PropertyExtractionInfo GetPropertyExtractionInfo(PropertyIds propertyId)
        {
            if (propertyData.TryGetValue(propertyId, out PropertyExtractionInfo info))
                return info;
            return new PropertyExtractionInfo()
            {
                QueryCached = element => element.GetCachedPropertyValue((int)propertyId),
                QueryCurrent = element => element.GetCurrentPropertyValue((int)propertyId),
            };
        }

        /// <summary>
        /// Does the same lookup as GetPropertyExtractionInfo but calls the getter directly.
        /// QueryCached below mirrors this for cached values.
        /// </summary>
        public static object QueryCurrent(IUIAutomationElement element, PropertyIds propertyId)
        {
            if (propertyData.TryGetValue(propertyId, out PropertyExtractionInfo info))
                return info.QueryCurrent(element);
            return element.GetCurrentPropertyValue((int)propertyId);
        }

        public static object QueryCached(IUIAutomationElement element, PropertyIds propertyId)
        {
            if (propertyData.TryGetValue(propertyId, out PropertyExtractionInfo info))
                return info.QueryCached(element);
            return element.GetCachedPropertyValue((int)propertyId);
        }

        internal class PropertyExtractionInfo
        {
            public Func<IUIAutomationElement, object> QueryCached;
            public Func<IUIAutomationElement, object> QueryCurrent;
        }
    }
}
