/*
 * Creates a native window that covers every screen and tries to register it as the desktop shell
 * window, undoing that on Dispose. Window creation and destruction go through the shared UI
 * dispatcher, so the handle lives on that thread. Registration saves the system minimized-window
 * metrics and turns on hiding of minimized windows. The saved values are restored if registration
 * fails or when the shell window is disposed. Progress is reported through the LogGenerated event.
 */
using GarmeVan.Common.Contracts.Logger;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Common.Shell.CustomShell
{
  public class CustomShellWindow : NativeWindowEx, ICustomShellWindow, IDisposable, ILogGenerator
  {
    /// <summary>
    /// RegisterWindowMessage returns the same id for the same string in every process, so other
    /// windows can recognise the broadcast sent in RegisterAsShell.
    /// </summary>
    private static uint shellHookMessage = User32.RegisterWindowMessage(au.ly(-1790887696));
    private readonly string title;
    private readonly Module.Dispatchers.SharedWindowDispatcher uiDispatcher;
    /// <summary>
    /// Filled by SaveMinimizedMetrics and written back by RestoreMinimizedMetrics; it keeps its
    /// default value until a save happens.
    /// </summary>
    private User32.MINIMIZEDMETRICS minimizedMetrics;

    public CustomShellWindow(string title, Module.Dispatchers.SharedWindowDispatcher uiDispatcher)
    {
      this.title = title;
      this.uiDispatcher = uiDispatcher;
    }

    public bool IsShellWindow => NativeWin32.NativeMethods.GetShellWindow() == Handle;

    public void Dispose()
    {
      // A zero handle means the window was never created, so there is nothing to restore or
      // destroy.
      if (Handle == IntPtr.Zero)
        return;
      if (IsShellWindow)
      {
        LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790887707), au.ly(-1790878575)));
        RestoreMinimizedMetrics();
      }
      LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790887898), au.ly(-1790878575)));
      uiDispatcher.Invoke(new Action(DestroyHandle), au.ly(-1790887898), au.ly(-1790887860));
      User32.SendNotifyMessage(User32.GetDesktopWindow(), 1024U, IntPtr.Zero, IntPtr.Zero);
      LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790887439), au.ly(-1790878575)));
    }

    public bool RegisterAsShell()
    {
      // Union of every screen's bounds. A 1920x1080 screen at (0,0) plus one at (1920,0) give a
      // 3840x1080 window at (0,0). Aggregate without a seed throws if there are no screens.
      Rectangle wholeDesktopBounds = Screen.AllScreens
          .Select(screen => screen.Bounds)
          .Aggregate(Rectangle.Union);
      LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790887658), au.ly(-1790878575)));
      uiDispatcher.Invoke((Action) (() =>
      {
        CreateParams createParams = new CreateParams();
        createParams.ClassName = au.ly(-1790887716);
        createParams.Caption = this.title;
        createParams.Width = wholeDesktopBounds.Width;
        createParams.Height = wholeDesktopBounds.Height;
        createParams.X = wholeDesktopBounds.Left;
        createParams.Y = wholeDesktopBounds.Top;
        this.CreateHandle(createParams);
      }), au.ly(-1790887658), au.ly(-1790887622));
      try
      {
        User32.SetWindowLong((HWND) Handle, User32.WindowLongFlags.GWL_USERDATA, new IntPtr(1229407553));
      }
      catch
      {
      }
      // If the window is already the shell, the metrics are neither saved nor changed.
      if (IsShellWindow)
        return true;
      LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790887600), au.ly(-1790878575)));
      // Saved before SetShellWindow so that a failed attempt can put the metrics back.
      SaveMinimizedMetrics();
      bool shellWindowSet = NativeWin32.NativeMethods.SetShellWindow(Handle);
      if (shellWindowSet)
      {
        User32.SendNotifyMessage(HWND.HWND_BROADCAST, CustomShellWindow.shellHookMessage, IntPtr.Zero, IntPtr.Zero);
        User32.CHANGEFILTERSTRUCT changefilterstruct = new User32.CHANGEFILTERSTRUCT()
        {
          cbSize = (uint) System.Runtime.InteropServices.Marshal.SizeOf<User32.CHANGEFILTERSTRUCT>()
        };
        // Lets message 74 through this window's message filter, so lower-integrity processes can
        // send it.
        User32.ChangeWindowMessageFilterEx((HWND) Handle, 74U, User32.MessageFilterExAction.MSGF_ALLOW, ref changefilterstruct);
      }
      User32.SendNotifyMessage(User32.GetDesktopWindow(), 1024U, IntPtr.Zero, IntPtr.Zero);
      if (!shellWindowSet)
      {
        LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790887569), au.ly(-1790878575)));
        RestoreMinimizedMetrics();
      }
      LogGenerated?.Invoke(LogEntry.Verbose(au.ly(-1790892326), au.ly(-1790878575)));
      return shellWindowSet;
    }

    private void SaveMinimizedMetrics()
    {
      // The current metrics are kept in the field, then a copy with ARW_HIDE added is applied.
      // Minimized windows are hidden while the original arrangement stays available for restoring.
      User32.SystemParametersInfo(User32.SPI.SPI_GETMINIMIZEDMETRICS, out minimizedMetrics);
      User32.MINIMIZEDMETRICS mm = new User32.MINIMIZEDMETRICS()
      {
        cbSize = (uint) System.Runtime.InteropServices.Marshal.SizeOf<User32.MINIMIZEDMETRICS>(),
        iWidth = minimizedMetrics.iWidth,
        iHorzGap = minimizedMetrics.iHorzGap,
        iVertGap = minimizedMetrics.iVertGap,
        iArrange = minimizedMetrics.iArrange | User32.ARW.ARW_HIDE
      };
      User32.SystemParametersInfo(User32.SPI.SPI_SETMINIMIZEDMETRICS, ref mm, false);
    }

    private void RestoreMinimizedMetrics() => User32.SystemParametersInfo(User32.SPI.SPI_SETMINIMIZEDMETRICS, ref minimizedMetrics, false);

    public event LogGeneratedEventHandler LogGenerated;
  }
}
