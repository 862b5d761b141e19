/*
 * Lists top-level windows whose class name starts with windowClass and whose title equals
 * windowTitle exactly, using the Win32 EnumWindows callback; a null filter accepts any window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NativeWin32;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Common.Module
{
    public class WindowSearcher
    {
        public static List<HWND> Search(string windowClass, string windowTitle)
        {
            var searchData = new SearchData();
            EnumWindows(
                (hwnd, lParam) =>
                {
                    // Class names are read into a 256-character buffer and titles into a
                    // 1024-character one, so a longer title is cut and cannot equal a windowTitle
                    // of that length.
                    string className = NativeMethods.GetClassName(hwnd, 256);
                    if (
                        windowClass == null || className.StartsWith(windowClass)
                    )
                    {
                        var windowText = new StringBuilder(1024);
                        InternalGetWindowText(hwnd, windowText, windowText.Capacity);
                        var text = windowText.ToString();
                        if (
                            windowTitle == null || windowTitle == text
                        )
                        {
                            searchData.Windows.Add(hwnd);
                        }
                    }

                    // Returning true keeps the enumeration going over every window.
                    return true;
                },
                IntPtr.Zero
            );
            return searchData.Windows;
        }

        private class SearchData
        {
            public readonly List<HWND> Windows = new List<HWND>();
        }
    }
}
