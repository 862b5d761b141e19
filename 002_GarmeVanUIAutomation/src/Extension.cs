/*
 * Extension methods that turn a UI Automation element array into wrapped UIAutomationElement
 * sequences. They also convert between the interop tagRECT/tagPOINT structs and System.Drawing
 * Rectangle/Point.
 */
using Interop.UIAutomationClient;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GarmeVan.UIAutomation;

public static class Extension
{
    /// <summary>
    /// Lazy: each element is fetched and wrapped only as the sequence is enumerated. A null array
    /// gives an empty sequence.
    /// </summary>
    public static IEnumerable<UIAutomationElement> ToEnumerable(this IUIAutomationElementArray array, UIAutomation automation)
    {
        if (array == null)
        {
            yield break;
        }

        for (int i = 0; i < array.Length; i++)
        {
            var childElement = array.GetElement(i);
            yield return UIAutomationElement.From(childElement, automation)!;
        }
    }

    public static UIAutomationElement[] ToArray(this IUIAutomationElementArray array, UIAutomation automation)
    {
        return array.ToEnumerable(automation).ToArray();
    }

    public static List<UIAutomationElement> ToList(this IUIAutomationElementArray array, UIAutomation automation)
    {
        return array.ToEnumerable(automation).ToList();
    }

    public static Rectangle ToRectangle(this tagRECT that)
    {
        // tagRECT stores edges while Rectangle stores a size, so left=10 and right=30 give a width
        // of 20.
        return new Rectangle(that.left, that.top, that.right - that.left, that.bottom - that.top);
    }

    /// <summary>
    /// Despite the shared name, this is the reverse conversion and returns a tagRECT. Right and
    /// Bottom are X+Width and Y+Height.
    /// </summary>
    public static tagRECT ToRectangle(this Rectangle that)
    {
        return new tagRECT()
        {
            left = that.Left,
            top = that.Top,
            right = that.Right,
            bottom = that.Bottom,
        };
    }

    public static Point ToPoint(this tagPOINT that)
    {
        return new Point(that.x, that.y);
    }

    public static tagPOINT ToPoint(this Point that)
    {
        return new tagPOINT
        {
            x = that.X,
            y = that.Y
        };
    }
}
