/*
 * Decides whether a window's UI Automation element matches a filter on control type, automation
 * id, name, a text scanner and nested child filters. Each set filter field must match, and unset
 * fields are skipped. Child filters are applied recursively to the element's direct children. Any
 * failure to reach the element or its children counts as no match.
 */
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;

namespace GarmeVan.Modules.Windows.UIAutomationElements
{
  public class UIAutomationElements : IUIAutomationElements
  {
    public bool IsMatching(IWindow window, UIAutomationElementFilter filter)
    {
      try
      {
        var automationElement = AutomationElement.FromHandle(window.Hwnd.DangerousGetHandle());

        return IsMatchingFilter(automationElement, filter);
      }
      catch
      {
        return false;
      }
    }

    private bool IsMatchingFilter(AutomationElement automationElement, UIAutomationElementFilter filter)
    {
      if (filter.Type != null)
      {
        // A property that throws reads as null, so a set filter value never matches it.
        if (filter.Type != ToString(() => automationElement.Current.ControlType.ProgrammaticName))
        {
          return false;
        }
      }

      if (filter.Id != null)
      {
        if (filter.Id != ToString(() => automationElement.Current.AutomationId))
        {
          return false;
        }
      }

      if (filter.Name != null)
      {
        if (filter.Name != ToString(() => automationElement.Current.Name))
        {
          return false;
        }
      }

      if (filter.TextScanner != null)
      {
        if (filter.TextScanner.IsMatch(ToString(() => GetText(automationElement))) == false)
        {
          return false;
        }
      }

      // With no child filters the element matches once the checks above have passed.
      if (filter.Children == null || filter.Children.Length == 0)
      {
        return true;
      }

      try
      {
        var children = automationElement.FindAll(TreeScope.Children, Condition.TrueCondition);

        var childrenFilters = filter.Children.ToList();
        foreach (AutomationElement child in children)
        {
          // Greedy pairing: each child uses up the first remaining filter it matches. With filters
          // [A, B], a child matching both takes A and a later child matching B takes B, giving
          // true. If neither child matches A, A is left over and the result is false.
          var childFilter = childrenFilters.FirstOrDefault(x => IsMatchingFilter(child, x));
          if (childFilter != null)
          {
            childrenFilters.Remove(childFilter);
          }
        }

        return childrenFilters.Count == 0;
      }
      catch
      {
        return false;
      }
    }

    private static string ToString<T>(Func<T> getValue)
    {
      try
      {
        return getValue().ToString();
      }
      catch
      {
        return default;
      }

    }

    /// <summary>
    /// ValuePattern is tried before TextPattern; an element with neither yields null.
    /// </summary>
    private static string GetText(AutomationElement automationElement)
    {
      if (automationElement.TryGetCurrentPattern(ValuePattern.Pattern, out var pattern))
      {
        return ((ValuePattern)pattern).Current.Value;
      }

      if (automationElement.TryGetCurrentPattern(TextPattern.Pattern, out pattern))
      {
        // -1 reads the whole document range with no length limit, and trailing carriage returns
        // are trimmed before scanning.
        return ((TextPattern)pattern).DocumentRange.GetText(-1).TrimEnd('\r');
      }

      return default;
    }
  }
}
