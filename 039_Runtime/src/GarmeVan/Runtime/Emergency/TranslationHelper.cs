/*
 * Localizes a WPF logical tree in place, replacing ContentControl string content or TextBlock text
 * that starts with "@" by the string looked up under the remaining key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using GarmeVan.Modules.Contracts.Localization;

namespace GarmeVan.Runtime.Emergency;

public static class TranslationHelper
{
    public static void Translate(ILocalization language, FrameworkElement rootElement, GetStringOptions? options = null)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(rootElement))
        {
            // Recurses only into children that are both IAddChild and FrameworkElement.
            if (child is IAddChild && child is FrameworkElement childElement)
                Translate(language, childElement, options);

            if (child is ContentControl contentControl)
            {
                // Non-string content is left alone; "@Save" looks up the key "Save".
                if (contentControl.Content is string { } content && content.StartsWith("@"))
                    contentControl.Content = language.GetString(content[1..], options);
            }
            else if (child is TextBlock textBlock)
            {
                if (textBlock.Text.StartsWith("@"))
                    textBlock.Text = language.GetString(textBlock.Text[1..], options);
            }
        }
    }
}
