/*
 * Filters the windows of a Windows collection in Z-order into an EnumerationResult, either live
 * through User32.EnumWindows or over a supplied window sequence. A bottom-to-top request first
 * collects windows top to bottom, keeping invisible ones. It then runs the sequence overload on
 * that list, which reverses it and applies the caller's full options. Both public paths feed each
 * window to the private step method, sharing a by-ref reachedFirstWindow flag. That method decides
 * whether the window is accepted and whether the walk continues. Rejection reasons are stored only
 * when GenerateDebugInformation is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vanara.PInvoke;

namespace GarmeVan.Windows
{
  public static class Enumerate
  {
    public static EnumerationResult EnumerateWindows( this Windows that, EnumerateWindowOptions options = null )
    {
      options = options ?? new EnumerateWindowOptions();
      // Returns an empty result without calling the API. When IncludeIME alone is set, the walk
      // still runs: both TopMost flags are then equal, so the TopMost filter is skipped.
      if( !options.IncludeTopMostWindows && !options.IncludeNonTopMostWindows && !options.IncludeIME )
        return new EnumerationResult();

      // The first pass leaves FirstWindowHwnd, LastWindowHwnd and both callbacks at their
      // defaults, so it never skips or stops early. These are applied only by the second pass,
      // after the list has been reversed.
      if( options.Direction == EnumerationDirection.BottomToTop )
      {
        // User32 api returns top to bottom only, so reverse when enumerating bottom up
        var pass1 = that.EnumerateWindows( new EnumerateWindowOptions
        {
          Direction = EnumerationDirection.TopToBottom,
          IncludeTopMostWindows = options.IncludeTopMostWindows,
          IncludeNonTopMostWindows = options.IncludeNonTopMostWindows,
          IncludeInvisibleWindows = true,
          IncludeIME = options.IncludeIME
        } );

        return that.EnumerateWindows( pass1.Windows, options );
      }

      var results = new EnumerationResult();
      if( options.GenerateDebugInformation )
        results.RejectionReasons = new Dictionary<Window, string>();

      // first window HWND is null means there is nothing to skip
      var reachedFirstWindow = options.FirstWindowHwnd == HWND.NULL;
      User32.EnumWindows( ( hwnd, lParam ) =>
      {
        // Handles that FindWindowByHandle does not resolve are skipped without a rejection entry,
        // and they can never mark the first window as reached.
        var window = that.FindWindowByHandle( hwnd );
        if( window == null )
          return true;

        var action = EnumerateWindows( window, ref reachedFirstWindow, results, options );
        // Returning false from the EnumWindows callback stops the native enumeration.
        return action == EnumerationStep.Continue;
      }, IntPtr.Zero );

      return results;
    }

    public static EnumerationResult EnumerateWindows( this Windows that, IEnumerable<Window> windows, EnumerateWindowOptions options = null )
    {
      options = options ?? new EnumerateWindowOptions();
      var results = new EnumerationResult();

      if( !options.IncludeTopMostWindows && !options.IncludeNonTopMostWindows && !options.IncludeIME )
        return results;

      if( options.Direction == EnumerationDirection.BottomToTop )
      {
        // The sequence is expected in top-to-bottom order, so reversing it yields bottom to top.
        windows = windows.Reverse();
      }

      if( options.GenerateDebugInformation )
        results.RejectionReasons = new Dictionary<Window, string>();

      bool reachedFirstWindow = options.FirstWindowHwnd == HWND.NULL; // first window HWND is null means there is nothing to skip

      foreach( var window in windows )
      {
        var action = EnumerateWindows( window, ref reachedFirstWindow, results, options );
        if( action == EnumerationStep.Abort )
          break;
      }
      return results;
    }

    private static EnumerationStep EnumerateWindows( Window window, ref bool reachedFirstWindow, EnumerationResult results, EnumerateWindowOptions options )
    {
      // Once FirstWindowHwnd has been seen, the flag stays true for every later window. Windows
      // before it are skipped without a rejection entry, but they still reach the abort check at
      // the end.
      reachedFirstWindow = reachedFirstWindow || options.FirstWindowHwnd == window.Hwnd;
      var continueEnumeration = reachedFirstWindow;

      if( continueEnumeration )
      {
        // The filter runs only when exactly one TopMost flag is set. For example, with
        // IncludeTopMostWindows true and IncludeNonTopMostWindows false, a window whose IsTopMost
        // is false gives false != true and is rejected.
        if( options.IncludeTopMostWindows != options.IncludeNonTopMostWindows )
        {
          var isTopMost = window.IsTopMost;
          if( options.IncludeTopMostWindows != isTopMost )
          {
            continueEnumeration = false;
            if( isTopMost )
              results.AddRejection( window, "Ignore TopMost window" );
            else
              results.AddRejection( window, "Ignore non-TopMost window" );

          }
        }
      }

      if( continueEnumeration && !options.IncludeInvisibleWindows )
      {
        if( !window.IsVisible )
        {
          continueEnumeration = false;
          results.AddRejection( window, "Ignore visible window" );
        }
      }

      // Cloaked windows are treated as invisible and are governed by the same flag.
      if( continueEnumeration && !options.IncludeInvisibleWindows )
      {
        if( window.IsCloaked )
        {
          continueEnumeration = false;
          results.AddRejection( window, "Ignore cloaked window" );
        }
      }

      if( continueEnumeration && !options.IncludeIME )
      {
        var className = window.Class;
        // Class names are matched exactly, with case sensitivity.
        if( className == "CicMarshalWnd" || className == "SysShadow" )
        {
          continueEnumeration = false;
          results.AddRejection( window, "Ignore IME window" );
        }
      }

      if( continueEnumeration && !options.IncludeLastWindow )
      {
        if( options.LastWindowHwnd == window.Hwnd )
        {
          continueEnumeration = false;
          results.AddRejection( window, "Ignore last window in enumeration" );
        }
      }

      if( continueEnumeration && !options.IncludeFirstWindow )
      {
        if( options.FirstWindowHwnd == window.Hwnd )
        {
          continueEnumeration = false;
          results.AddRejection( window, "Ignore first window in enumeration" );
        }
      }

      string rejectionReason;
      if( continueEnumeration && options.CanEnumerateFunc != null )
      {
        // The callback sees only the windows accepted so far, not the rejected ones.
        if( !options.CanEnumerateFunc( window, results.Windows, out rejectionReason ) )
        {
          continueEnumeration = false;
          results.AddRejection( window, rejectionReason ?? "Window rejected" );
        }
      }

      // These overrides run after every filter, including CanEnumerateFunc, so a matching first or
      // last window is accepted even if it was rejected above.
      if( options.IncludeLastWindow && options.LastWindowHwnd == window.Hwnd )
        continueEnumeration = true; // Given LastWindowHwnd has highest priority for inclusion
      if( options.IncludeFirstWindow && options.FirstWindowHwnd == window.Hwnd )
        continueEnumeration = true; // Given FirstWindowHwnd has highest priority for inclusion

      if( continueEnumeration )
      {
        // A null reason removes any rejection entry left by the filters. With
        // ListIncludedWindowsInDebugInformation set, that entry is replaced with "Window
        // accepted".
        results.AddRejection( window, options.GenerateDebugInformation && options.ListIncludedWindowsInDebugInformation ? "Window accepted" : null );
        results.Windows.Add( window );
      }

      // Reaching LastWindowHwnd always aborts after this window is handled, whether or not it was
      // accepted. MustAbortFunc is consulted for every other window, including rejected ones.
      if( options.LastWindowHwnd != window.Hwnd )
      {
        if( options.MustAbortFunc == null || !options.MustAbortFunc( window, results.Windows ) )
          return EnumerationStep.Continue;
      }

      return EnumerationStep.Abort;
    }

    /// <summary>
    /// By default both TopMost bands and invisible windows are included, IME windows are excluded,
    /// and Direction is TopToBottom, the enum's first value.
    /// </summary>
    public class EnumerateWindowOptions
    {
      public bool IncludeTopMostWindows = true;
      public bool IncludeNonTopMostWindows = true;
      public bool IncludeInvisibleWindows = true;

      /// <summary>
      /// With NULL, every window counts as reached from the start.
      /// </summary>
      public HWND FirstWindowHwnd = HWND.NULL;
      public HWND LastWindowHwnd = HWND.NULL;

      public bool IncludeLastWindow = true;
      public bool IncludeFirstWindow = true;
      public bool GenerateDebugInformation;
      public bool ListIncludedWindowsInDebugInformation;

      public EnumerationDirection Direction;
      public bool IncludeIME;
      public MustAbortEnumerationCallback MustAbortFunc;
      public CanEnumerateWindowCallback CanEnumerateFunc;
    }

    public class EnumerationResult
    {
      public List<Window> Windows = new List<Window>();
      /// <summary>
      /// Stays null unless GenerateDebugInformation is set, and then AddRejection does nothing.
      /// </summary>
      public Dictionary<Window, string> RejectionReasons;

      /// <summary>
      /// A later reason for the same window overwrites the earlier one, and a null reason removes
      /// the entry.
      /// </summary>
      internal void AddRejection( Window window, string rejectionReason )
      {
        if( RejectionReasons == null )
          return;

        if( rejectionReason == null )
        {
          RejectionReasons.Remove( window );
          return;
        }

        RejectionReasons[window] = rejectionReason;
      }
    }

    public enum EnumerationDirection
    {
      TopToBottom,
      BottomToTop
    }


    /// <summary>
    /// Returning true stops the walk after the current window.
    /// </summary>
    public delegate bool MustAbortEnumerationCallback( Window currentWindow, IEnumerable<Window> enumeratedWindow );
    /// <summary>
    /// Returning false rejects the window; a null reason is recorded as "Window rejected".
    /// </summary>
    public delegate bool CanEnumerateWindowCallback( Window currentWindow, IEnumerable<Window> enumeratedWindow, out string rejectionReason );

    private enum EnumerationStep
    {
      Abort = 0,
      Continue = 1
    }
  }
}
