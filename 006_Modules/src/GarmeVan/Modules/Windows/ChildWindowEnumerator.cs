/*
 * Collects the child windows of a given window as a list of module-level Window wrappers, through
 * a shared instance.
 */
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Collections.Generic;

namespace GarmeVan.Modules.Windows
{
  public class ChildWindowEnumerator : IChildWindowEnumerator
  {
    public static readonly ChildWindowEnumerator Instance = new ChildWindowEnumerator();

    public List<IWindow> EnumerateChildren(IWindow window)
    {
      List<IWindow> childWindows = new List<IWindow>();
      // The callback runs for each child and returns true to continue the enumeration. It wraps
      // each hwnd in a native Window with a null owner collection, then in the module Window.
      Vanara.PInvoke.User32.EnumChildWindows((Vanara.PInvoke.HWND) window.Hwnd, (Vanara.PInvoke.User32.EnumWindowsProc) ((hwnd, data) =>
      {
        GarmeVan.Windows.Window nativeWindow = new GarmeVan.Windows.Window((GarmeVan.Windows.Windows) null, hwnd);
        childWindows.Add(new GarmeVan.Modules.Windows.Window(nativeWindow));
        return true;
      }), IntPtr.Zero);
      return childWindows;
    }
  }
}
