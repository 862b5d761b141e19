/*
 * Converts raw UI Automation property values into the caller's type T, such as bool, Rectangle,
 * IntPtr, CultureInfo, wrapped elements or arrays of these. The target kind is worked out from T
 * once per instance into flags, and ConvertFromRawToT then picks the array or the single path.
 * ConvertSingleValue maps one raw value by the first matching flag. Values that fit no rule are
 * returned unchanged for the final cast to T, and any exception is caught by Query and turned into
 * a failed result.
 */
using GarmeVan.UIAutomation.EventHandler;
using GarmeVan.UIAutomation.Enums;
using Interop.UIAutomationClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GarmeVan.UIAutomation.ValueQuery
{
    public class SmartProperty<T> : Property<T>
    {
        private readonly bool isArray = typeof(T).IsArray;
        private readonly bool isObjectTarget = IsTargetType(typeof(object));
        private readonly bool isBoolTarget = IsTargetType(typeof(bool));
        private readonly bool isIntPtrTarget = IsTargetType(typeof(IntPtr));
        private readonly bool isRectangle = IsTargetType(typeof(Rectangle));
        /// <summary>
        /// Also set for exactly IEnumerable&lt;UIAutomationElement&gt;, since the element-array
        /// conversion returns an enumerable rather than an array.
        /// </summary>
        private readonly bool isAutomationElement = IsTargetType(typeof(UIAutomationElement)) || IsTargetType(typeof(IEnumerable<UIAutomationElement>));
        private readonly bool isCultureInfo = IsTargetType(typeof(System.Globalization.CultureInfo));

        private static bool IsTargetType(Type type)
        {
            // Matches T itself or T's element type, so both bool and bool[] set isBoolTarget.
            return typeof(T) == type || (typeof(T).HasElementType && typeof(T).GetElementType() == type);
        }

        public SmartProperty(PropertyIds propertyId) : base(propertyId)
        {
        }

        protected override T ConvertFromRawToT(object rawValue, UIAutomationElement element)
        {
            if (isArray)
                return (T)ConvertArrayValue(rawValue, element);
            else
                return (T)ConvertSingleValue(rawValue, element);
        }

        private object ConvertArrayValue(object rawValue, UIAutomationElement element)
        {
            if (isRectangle)
            {
                if (rawValue is double[] doubleArray)
                {
                    // Each rectangle takes four doubles, passed as x, y, width and height, and
                    // leftover values are dropped: 9 doubles give 2 rectangles and the ninth is
                    // ignored. The int casts truncate, so 10.7 becomes 10.
                    int rectCount = doubleArray.Length / 4;
                    Rectangle[] rectangles = new Rectangle[rectCount];
                    for (int i = 0; i < rectCount; i++)
                    {
                        int offset = i * 4;
                        rectangles[i] = new Rectangle((int)doubleArray[offset], (int)doubleArray[offset + 1], (int)doubleArray[offset + 2], (int)doubleArray[offset + 3]);
                    }
                    return (T)(object)rectangles;
                }
            }
            else if (isAutomationElement)
            {
                // An element array arrives as one IUIAutomationElementArray, so it is converted as
                // a single value rather than item by item.
                return (T)ConvertSingleValue(rawValue, element);
            }

            // Also reached when a Rectangle target got no double[]. Each item is converted on its
            // own into a new array of T's element type.
            if (rawValue is Array array)
            {
                Array converted = Array.CreateInstance(typeof(T).GetElementType(), array.Length);
                int index = 0;
                foreach (object item in array)
                    converted.SetValue(ConvertSingleValue(item, element), index++);
                return (T)(object)converted;
            }

            // A raw value that is not an array is passed through for the final cast to T.
            return (T)rawValue;
        }

        private object ConvertSingleValue(object rawValue, UIAutomationElement element)
        {
            if (isBoolTarget)
            {
                // Only the integer 1 maps to true; any other integer, such as 0 or -1, gives
                // false.
                if (rawValue is int intValue)
                    return intValue == 1;
                if (rawValue is bool boolValue)
                    return boolValue;

                // Raw values of other types throw here, and Query reports that as a failure.
                throw new InvalidCastException();
            }
            else if (isRectangle)
            {
                if (rawValue is tagRECT tagRect)
                    return tagRect.ToRectangle();
                if (rawValue is double[] doubleArray)
                    return new Rectangle((int)doubleArray[0], (int)doubleArray[1], (int)doubleArray[2], (int)doubleArray[3]);

                throw new InvalidCastException();
            }
            else if (isIntPtrTarget)
            {
                if (rawValue is IntPtr pointer)
                    return pointer;
                if (rawValue is int intValue)
                    return new IntPtr(intValue);
                // Integer handles of either width are widened into an IntPtr.
                if (rawValue is long longValue)
                    return new IntPtr(longValue);

                throw new InvalidCastException();
            }
            else if (isAutomationElement)
            {
                if (rawValue is IUIAutomationElementArray elementArray)
                    return elementArray.ToEnumerable(element.Automation);
                else if (rawValue is IUIAutomationElement singleElement)
                    return UIAutomationElement.From(singleElement, element.Automation);

                throw new InvalidCastException();
            }
            else if (isCultureInfo)
            {
                if (rawValue is int lcid)
                {
                    // An LCID of 0 gives null instead of a culture.
                    if (lcid == 0)
                        return null;
                    else
                    {
                        try
                        {
                            return System.Globalization.CultureInfo.GetCultureInfo(lcid);
                        }
                        catch
                        {
                            // An LCID that GetCultureInfo rejects also gives null, which is a
                            // successful result, not a failure.
                            return null;
                        }
                    }
                }
                else
                    return null;
            }
            else if (isObjectTarget)
            {
                if (rawValue is tagRECT tagRect)
                    return tagRect.ToRectangle();
                else if (rawValue is IUIAutomationElementArray elementArray)
                    return elementArray.ToEnumerable(element.Automation);
                else if (rawValue is IUIAutomationElement singleElement)
                    return UIAutomationElement.From(singleElement, element.Automation);

                return rawValue;
            }
            else
                return rawValue;
        }
    }
}
