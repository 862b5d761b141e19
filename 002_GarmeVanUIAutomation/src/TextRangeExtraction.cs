/*
 * Splits a UI Automation text range into pieces of one unit each, and each piece reads its text
 * and screen rectangles lazily. The Extract overloads reduce an element, a text pattern or a range
 * array to single ranges. The core overload collapses a clone to its start and repeatedly extends
 * it by one unit, a word by default, clipped to the original range. It falls back to one character
 * when the unit text is not longer. Each non-blank step becomes a TextRangeExtractionUnit holding
 * its own clones, and these are gathered in a TextRangeExtraction that disposes them together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

using Interop.UIAutomationClient;

namespace GarmeVan.UIAutomation;

public class TextRangeExtraction : IDisposable
{
    public readonly List<TextRangeExtractionUnit> Units = new List<TextRangeExtractionUnit>();

    public void Dispose()
    {
        foreach (var range in Units)
        {
            range.Dispose();
        }
    }
}

/// <summary>
/// Owns two clones of the range it was given, so the caller can keep moving its own range. Text and
/// rectangles are cached under syncRoot, and reads after Dispose return whatever was cached.
/// </summary>
public class TextRangeExtractionUnit : IDisposable
{
    private readonly ComDisposable<IUIAutomationTextRange> textRange;
    private readonly ComDisposable<IUIAutomationTextRange> textRangeForBounds;
    private readonly object syncRoot = new object();

    private UIAutomationElement? ownerElement;
    private RectangleF[]? boundingRectangles;
    private string? text;
    private bool isDisposed = false;

    public TextRangeExtractionUnit(IUIAutomationTextRange textRange, TextUnit usedTextUnit, UIAutomationElement? ownerElement)
    {
        this.ownerElement = ownerElement;
        this.textRange = ComDisposable.From(textRange.Clone());
        this.textRangeForBounds = ComDisposable.From(textRange.Clone());
        // The bounds clone is widened to the whole enclosing unit, so its rectangles cover, for
        // example, the full word even when the text range was clipped.
        this.textRangeForBounds.Value.ExpandToEnclosingUnit(usedTextUnit);
    }

    public void UpdateBoundingRectangles()
    {
        lock (syncRoot)
        {
            if (isDisposed)
            {
                return;
            }

            try
            {
                // Any failure is swallowed, leaving the previous rectangles, or none.
                boundingRectangles = TextRangeExtractor.GetRectangles(textRangeForBounds.Value.GetBoundingRectangles()).ToArray();
            }
            catch
            {

            }
        }
    }

    public void UpdateText()
    {
        lock (syncRoot)
        {
            if (isDisposed)
            {
                return;
            }

            // -1 asks for all text in the range, with no length limit.
            text = textRange.Value.GetText(-1);
        }
    }

    public void ScrollIntoView()
    {
        lock (syncRoot)
        {
            if (isDisposed)
            {
                return;
            }

            // First scrolls the owner element when it supports ScrollItem, then the range itself.
            // Passing 0 means not aligned to the top.
            ownerElement!.Patterns.ScrollItem?.Value?.ScrollIntoView();
            textRange.Value.ScrollIntoView(0);
        }
    }

    public string? Text
    {
        get
        {
            lock (syncRoot)
            {
                if (isDisposed)
                {
                    return text;
                }

                if (text == null)
                {
                    // UpdateText takes the same lock again. Monitor locks are reentrant, so this
                    // cannot deadlock.
                    UpdateText();
                }

                return text;
            }
        }
    }

    public RectangleF[] BoundingRectangles
    {
        get
        {
            lock (syncRoot)
            {
                if (isDisposed)
                {
                    return boundingRectangles ?? System.Array.Empty<RectangleF>();
                }

                if (boundingRectangles == null)
                {
                    UpdateBoundingRectangles();
                }

                // Falls back to an empty array when reading failed, so callers never get null.
                return boundingRectangles ?? System.Array.Empty<RectangleF>();
            }
        }
    }

    public RectangleF BoundingRectangle
    {
        get
        {
            var rectangles = BoundingRectangles;

            if (rectangles.Length == 0)
            {
                return RectangleF.Empty;
            }

            // Union of all the rectangles: (0,0,10,10) and (20,0,5,10) give (0,0,25,10). The first
            // rectangle is also unioned with itself, which changes nothing.
            var union = rectangles.First();
            foreach (var rectangle in rectangles)
            {
                union = RectangleF.Union(union, rectangle);
            }

            return union;
        }
    }

    public void Dispose()
    {
        lock (syncRoot)
        {
            if (isDisposed)
            {
                return;
            }

            // Only the flag is set under the lock, and the COM release happens afterwards. A
            // second Dispose returns above.
            isDisposed = true;
        }

        textRange.Dispose();
        textRangeForBounds.Dispose();
        ownerElement = null;

    }
}

public static class TextRangeExtractor
{
    public static TextRangeExtraction? Extract(UIAutomationElement? element, TextUnit unit)
    {
        if (element == null)
        {
            return null;
        }

        // The pattern, and in the next overload the document range, are released on return. The
        // extraction units hold their own clones.
        using var textPattern = ComDisposable.From(element.Patterns.Text.Value);

        return Extract(textPattern.Value, unit, element.Automation);
    }

    public static TextRangeExtraction? Extract(IUIAutomationTextPattern? textPattern, TextUnit unit, UIAutomation automation)
    {
        if (textPattern == null)
        {
            return null;
        }

        using var documentRange = ComDisposable.From(textPattern.DocumentRange);

        return Extract(documentRange.Value, unit, automation);
    }

    public static TextRangeExtraction[] Extract(IUIAutomationTextRangeArray? ranges, TextUnit unit, UIAutomation automation)
    {
        if(ranges == null)
        {
            return Array.Empty<TextRangeExtraction>();
        }

        var results = new List<TextRangeExtraction>();

        for (int i = 0; i < ranges.Length; i++)
        {
            // Each range is released after it is extracted. Ranges that yield no units are left
            // out of the array.
            using var range = ComDisposable.From(ranges.GetElement(i));
            var result = Extract(range.Value, unit, automation);
            if(result != null)
            {
                results.Add(result);
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// Extends range's end by one unit, clips it to masterRange's end and returns the covered text.
    /// Returns null when the end cannot move a full unit, when the start already lies at or past
    /// masterRange's end, or when the text is only the object replacement character U+FFFC. With
    /// commitChanges false, a successful read restores both endpoints from the clone.
    /// </summary>
    private static string? GetEncloseUnit(IUIAutomationTextRange? range, IUIAutomationTextRange masterRange,
        TextUnit unit = TextUnit.TextUnit_Word,
        bool commitChanges = true)
    {
        using var oldRange = ComDisposable.From(range!.Clone());

        var moved = range.MoveEndpointByUnit(
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
            unit,
            1);

        if (moved != 1)
        {
            return null;
        }

        if (range.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
            masterRange,
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) >= 0)
        {
            return null;
        }

        if (range.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
             masterRange,
             TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) > 0)
        {
            range.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                masterRange,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
        }

        var result = range.GetText(-1);

        if (!commitChanges)
        {
            range.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                oldRange.Value,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);

            range.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                oldRange.Value,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);

        }

        if(result.Length == 1 && result[0] == 0xFFFC)
        {
            return null;
        }

        return result;
    }


    private static bool MoveToNextUnit(
        IUIAutomationTextRange range,
        IUIAutomationTextRange masterRange, 
        TextUnit unit, out TextUnit usedTextUnit)
    {


        usedTextUnit = unit;

        // Both probes run without committing, so they compare candidates from the same start.
        var nextCharacter = GetEncloseUnit(range, masterRange, TextUnit.TextUnit_Character, false);
        var nextUnit = GetEncloseUnit(range, masterRange, unit, false);

        if(nextUnit == null && nextCharacter == null)
        {
            return false;
        }

        // A lifted comparison with a null operand is false, so a null unit text falls to the
        // character branch. The unit is used only when its text is strictly longer, for example
        // word "abc" against character "a".
        if ((nextUnit?.Length > nextCharacter?.Length) || nextCharacter == null)
        {
            GetEncloseUnit(range, masterRange, usedTextUnit, true);
        }
        else
        {
            usedTextUnit = TextUnit.TextUnit_Character;

            GetEncloseUnit(range, masterRange, usedTextUnit, true);
        }

        return true;
    }

    public static TextRangeExtraction? Extract(IUIAutomationTextRange? originalRange, TextUnit unit, UIAutomation automation)
    {
        if(originalRange == null)
        {
            return null;
        }

        using var currentRange = ComDisposable.From(originalRange!.Clone());

        TextRangeExtraction? result = null;

        // An empty range, where start equals end, gives null.
        if(currentRange.Value.CompareEndpoints(
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
            currentRange.Value,
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) == 0)
        {
            return null;
        }

        // Collapses the working clone to the original start, and each loop step then grows it
        // forward.
        currentRange.Value.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                currentRange.Value,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);

        while (MoveToNextUnit(currentRange.Value, originalRange, unit, out var usedUnit))
        {
            result = result ?? new TextRangeExtraction();

            // The unit clones currentRange, so collapsing it below does not alter the stored unit.
            var extractionUnit = new TextRangeExtractionUnit(currentRange.Value, usedUnit, UIAutomationElement.From(currentRange.Value.GetEnclosingElement(), automation));

            // Reading Text also fills the unit's cache. Blank or whitespace-only units are
            // released at once.
            if (string.IsNullOrWhiteSpace(extractionUnit.Text))
            {
                extractionUnit.Dispose();
            }
            else
            {
                result.Units.Add(extractionUnit);
            }

            
            // Moving the start to the end collapses the range after the unit just taken, so the
            // next step begins there.
            currentRange.Value.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                currentRange.Value,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
        }

        // If every unit was blank, the empty result is disposed and null is returned.
        if (result != null && result.Units.Count == 0)
        {
            result.Dispose();
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Reads the flat array from GetBoundingRectangles as groups of left, top, width and height.
    /// For example, [1,2,3,4,5,6,7,8] gives two rectangles.
    /// </summary>
    internal static List<RectangleF> GetRectangles(double[] values)
    {
        var result = new List<RectangleF>();
        
        for(var i = 0; i < values.Length; i += 4)
        {
            var rectangle = new RectangleF((float)values[i + 0],
                    (float)values[i + 1],
                    (float)values[i + 2],
                    (float)values[i + 3]);

            result.Add(rectangle);
        }

        return result;
    }
}
