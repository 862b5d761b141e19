/*
 * Reads an element's text or value content through UI Automation control patterns.
 * GetContentFromPatterns and TryGetContentFromPatterns try the Text, Value, RangeValue and
 * TextEdit patterns in that order and use the first pattern the element supports. The Try form
 * also reports which pattern gave the value. Each method turns an exception into a null or false
 * result.
 */
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.ValueQuery
{
   public static class Extensions
    {

        public static object GetTextChildPatternContent(this UIAutomationElement that)
        {
            try
            {
                // Null comes back both when the element has no TextChild pattern and when reading
                // the pattern throws.
                var textChildPattern = that.Patterns.TextChild.Value;

                if (textChildPattern != null)
                    return textChildPattern.TextRange.GetText(-1);
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Because Text is checked first, an element that has both the Text and Value patterns
        /// yields its document text, not its value. The type of the result depends on the pattern
        /// that answered.
        /// </summary>
        public static object GetContentFromPatterns(this UIAutomationElement that)
        {
            try
            {
                var patterns = that.Patterns;

                var textPattern = patterns.Text.Value;

                if (textPattern != null)
                    return textPattern.DocumentRange.GetText(-1);

                var valuePattern = patterns.Value.Value;

                if (valuePattern != null)
                    return valuePattern.CurrentValue;

                var rangeValuePattern = patterns.RangeValue.Value;

                if (rangeValuePattern != null)
                    return rangeValuePattern.CurrentValue;

                var textEditPattern = patterns.TextEdit.Value;

                if (textEditPattern != null)
                    return textEditPattern.DocumentRange.GetText(-1);
            }

            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// On false, usedPattern stays 0 and value stays null, because neither is assigned before
        /// an exception or the final return.
        /// </summary>
        public static bool TryGetContentFromPatterns(this UIAutomationElement that, out PatternIds usedPattern, out object value)
        {
            usedPattern = 0;
            value = null;

            try
            {
                var patterns = that.Patterns;

                var textPattern = patterns.Text.Value;

                if (textPattern != null)
                {
                    value = textPattern.DocumentRange.GetText(-1);
                    usedPattern = PatternIds.Text;
                    return true;
                }

                var valuePattern = patterns.Value.Value;

                if (valuePattern != null)
                {
                    value = valuePattern.CurrentValue;
                    usedPattern = PatternIds.Value;
                    return true;
                }

                var rangeValuePattern = patterns.RangeValue.Value;

                if (rangeValuePattern != null)
                {
                    value = rangeValuePattern.CurrentValue;
                    usedPattern = PatternIds.RangeValue;
                    return true;
                }

                var textEditPattern = patterns.TextEdit.Value;

                if (textEditPattern != null)
                {
                    value = textEditPattern.DocumentRange.GetText(-1);
                    usedPattern = PatternIds.TextEdit;
                    return true;
                }

                return false;
            }

            catch
            {
                return false;
            }
        }
    }
}
