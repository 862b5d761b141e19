namespace GarmeVan.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using Vanara.PInvoke;
    using Vanara.Extensions;

    using WNDCLASSEX = Vanara.PInvoke.User32.WNDCLASSEX;

    /// <summary>
    /// A NativeWindow subclass that automates most of the work required 
    /// to create a native window, and uses P/Invoke declarations which
    /// are 64-bit compatible.
    /// </summary>
    public abstract class NativeWindowEx : NativeWindow
    {
        private static readonly Dictionary<string, WNDCLASSEX> s_WindowClasses = new Dictionary<string, WNDCLASSEX>();

        /// <summary>
        /// Creates a new native window from the given creation parameters.
        /// </summary>
        /// <param name="cp">The creation parameters for the window.</param>
        public override void CreateHandle(CreateParams cp)
        {
            this.RegisterClass(cp);

            User32.SafeHWND safeHWND = User32.CreateWindowEx(
                (User32.WindowStylesEx)cp.ExStyle,
                cp.ClassName,
                cp.Caption,
                (User32.WindowStyles)cp.Style,
                cp.X, cp.Y, cp.Width, cp.Height,
                cp.Parent,
                HMENU.NULL,
                HINSTANCE.NULL,
                IntPtr.Zero);

            try
            {
                User32.SetWindowLong(safeHWND, User32.WindowLongFlags.GWL_STYLE, cp.Style);
            }
            catch
            {
            }

            try
            {
                User32.SetWindowLong(safeHWND, User32.WindowLongFlags.GWL_EXSTYLE, cp.ExStyle);
            }
            catch
            {
            }

            this.AssignHandle(safeHWND.DangerousGetHandle());
            safeHWND.SetHandleAsInvalid();
        }

        /// <summary>
        /// Registers a window class for subsequent use in calls to the CreateWindowEx function.
        /// </summary>
        /// <param name="cp">The creation parameters.</param>
        private void RegisterClass(CreateParams cp)
        {
            lock (s_WindowClasses)
            {
                if (s_WindowClasses.ContainsKey(cp.ClassName))
                    return;

                WNDCLASSEX wce = new WNDCLASSEX()
                {
                    cbSize = (uint)Marshal.SizeOf<WNDCLASSEX>(),
                    style = (User32.WindowClassStyles)cp.ClassStyle,
                    lpfnWndProc = WindowProc,
                    hInstance = Marshal.GetHINSTANCE(this.GetType().Module),
                    hCursor = User32.LoadCursor(HINSTANCE.NULL, User32.IDC_ARROW),
                    hbrBackground = new HBRUSH(new IntPtr(2)),
                    lpszClassName = cp.ClassName
                };

                if (User32.RegisterClassEx(wce) == Kernel32.ATOM.INVALID_ATOM &&
                    Marshal.GetLastWin32Error() != (int)Win32Error.ERROR_CLASS_ALREADY_EXISTS)
                    throw new Exception("RegisterClassEx() error!");

                s_WindowClasses.Add(cp.ClassName, wce);
            }
        }

        private static User32.WindowProc WindowProc = (HWND hwnd, uint msg, IntPtr wParam, IntPtr lParam) =>
        {
            return User32.DefWindowProc(hwnd, msg, wParam, lParam);
        };
    }
}
