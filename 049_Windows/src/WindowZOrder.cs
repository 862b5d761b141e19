/*
 * Reads and changes window Z-order through User32 and formats handles for diagnostics.
 * FindWindowAbove walks bottom to top from a given window within the same TopMost band,
 * considering only visible windows and filtering further with its own callback.
 * MustAbortEnumeration stops that walk at the first accepted window, so the result is the nearest
 * qualifying window above. When none qualifies, it falls back to HWND_TOP or HWND_TOPMOST.
 * ChangeZOrder and ForceTop reposition windows with SetWindowPos while keeping size and position,
 * without redrawing or activating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NativeWin32;
using GarmeVan.Windows;
using static GarmeVan.Windows.Enumerate;
using Vanara.PInvoke;

internal static class WindowZOrder
{
  /// <summary>
  /// The unchecked cast is needed because the constant sets the sign bit of an int.
  /// </summary>
  private const int WS_POPUP = unchecked( (int)0x80000000 );

  private const User32.SetWindowPosFlags PositionFlags = User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOREDRAW | User32.SetWindowPosFlags.SWP_NOACTIVATE;

  public static bool IsTopMost( HWND hwnd )
  {
    // Tests the WS_EX_TOPMOST bit of the extended style.
    return (User32.GetWindowLong( hwnd, User32.WindowLongFlags.GWL_EXSTYLE ) & (int)User32.WindowStylesEx.WS_EX_TOPMOST) == (int)User32.WindowStylesEx.WS_EX_TOPMOST;
  }

  public static bool IsChromiumPopup( Window window )
  {
    if( window.Class != "Chrome_WidgetWin_0" )
      return false;

    if( (window.Style & WS_POPUP) == WS_POPUP )
      return true;

    if( window.ExStyle == 0x08000188 )
      return true;

    return false;
  }

  public static void ChangeZOrder( HWND child, HWND parent )
  {
    // SetWindowPos places child directly after parent in the Z-order.
    User32.SetWindowPos( child, parent, 0, 0, 0, 0, PositionFlags );
  }

  public static HWND FindWindowAbove( EnumerationResult enumeratedWindows, GarmeVan.Windows.Windows windows, HWND hwnd, IEnumerable<HWND> windowsToSkip = null )
  {
    // The band of hwnd decides which band is searched, so the walk never crosses the TopMost
    // boundary.
    var isTopMost = WindowZOrder.IsTopMost( hwnd );

    var options = new EnumerateWindowOptions
    {
      Direction = EnumerationDirection.BottomToTop,
      IncludeTopMostWindows = isTopMost,
      IncludeNonTopMostWindows = !isTopMost,
      IncludeInvisibleWindows = false,
      IncludeIME = false,
      FirstWindowHwnd = hwnd,
      IncludeFirstWindow = false,
      CanEnumerateFunc = delegate( Window currentWindow, IEnumerable<Window> enumeratedWindow, out string rejectionReason )
      {
        rejectionReason = null;

        // Check whether window is known to be above in Z-order
        if( windowsToSkip != null && windowsToSkip.Contains( currentWindow.Hwnd ) )
        {
          rejectionReason = "Window is known to be above in Z-order.";
          return false;
        }

        // Check whether window is a minimized window.
        if( currentWindow.IsMinimized )
        {
          rejectionReason = "Window is minimized.";
          return false;
        }

        if( currentWindow.Class == "Borland:CodeGear:VCLComponent" )
        {
          rejectionReason = "Ignore PrintWindow interference window of Internet Explorer.";
          return false;
        }

        if( currentWindow.Class == "Chrome_WidgetWin_0" )
        {
          rejectionReason = "Ignore Google Chrome/Chromium caption window.";
          return false;
        }

        return true;
      },
      MustAbortFunc = MustAbortEnumeration
    };

    // Passing an earlier result reuses its window list instead of calling EnumWindows again.
    var enumResult = enumeratedWindows == null
      ? windows.EnumerateWindows( options )
      : windows.EnumerateWindows( enumeratedWindows.Windows, options );

    // MustAbortEnumeration stops after the first accepted window, so the list holds at most one
    // entry.
    if( enumResult.Windows.Count > 0 )
      return enumResult.Windows.Last().Hwnd;
    else
    {
      // With nothing above in the band, the band's top sentinel is returned.
      if( !isTopMost )
        return HWND.HWND_TOP;
      else
        return HWND.HWND_TOPMOST;
    }
  }

  public static void ForceTop( HWND hWnd, bool makeTopAndBottom )
  {
    // With makeTopAndBottom, the window ends TopMost; otherwise it ends non-TopMost after first
    // being moved into the TopMost band.
    if( makeTopAndBottom )
    {
      User32.SetWindowPos( hWnd, HWND.HWND_NOTOPMOST, 0, 0, 0, 0, PositionFlags );
      User32.SetWindowPos( hWnd, HWND.HWND_TOPMOST, 0, 0, 0, 0, PositionFlags );
    }
    else
    {
      User32.SetWindowPos( hWnd, HWND.HWND_TOPMOST, 0, 0, 0, 0, PositionFlags );
      User32.SetWindowPos( hWnd, HWND.HWND_NOTOPMOST, 0, 0, 0, 0, PositionFlags );
    }
  }


  public static string GetWindowTitle( HWND hWnd, bool showParent = false )
  {
    // Sentinel handles are named rather than queried.
    if( hWnd == HWND.HWND_BOTTOM )
      return "HWND_BOTTOM";

    if( hWnd == HWND.HWND_TOP )
      return "HWND_TOP";

    if( hWnd == HWND.HWND_TOPMOST )
      return "HWND_TOPMOST";

    string windowTitle;

    var sb = new System.Text.StringBuilder( 256 );
    User32.InternalGetWindowText( hWnd, sb, 256 );
    windowTitle = sb.ToString().Trim();

    // An empty or whitespace title falls back to the class name. A non-empty one is quoted, giving
    // for example "1234: 'Untitled'".
    if( windowTitle == string.Empty )
      windowTitle = NativeMethods.GetClassName( hWnd, 256 );
    else
      windowTitle = "'" + windowTitle + "'";

    var result = string.Format( "{0}: {1}", hWnd.DangerousGetHandle().ToInt64(), windowTitle );

    if( showParent )
    {
      // The recursion climbs the owner/parent chain until GetRealParent returns NULL.
      var parent = GetRealParent( hWnd );
      if( parent != HWND.NULL )
        return result + " parent: " + GetWindowTitle( parent, true );
    }

    return result;
  }



  /// <summary>
  /// Returns the owner of the window or, if it has none, its parent.
  /// </summary>
  /// <param name="hWnd"></param>
  /// <returns></returns>
  public static HWND GetRealParent( HWND hWnd )
  {
    HWND first, second = HWND.NULL;
    first = User32.GetWindow( hWnd, User32.GetWindowCmd.GW_OWNER );
    second = first;
    if( second != HWND.NULL )
      return first;
    else
      return User32.GetAncestor( hWnd, User32.GetAncestorFlag.GA_PARENT );
  }

  internal static bool MustAbortEnumeration( Window currentWindow, IEnumerable<Window> enumeratedWindows )
  {
    // True as soon as any window has been accepted, which aborts FindWindowAbove's walk after that
    // window.
    return enumeratedWindows.Any();
  }
}
