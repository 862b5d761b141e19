/*
 * Holds the state behind one named shared dispatcher: a hidden window with its own message loop,
 * the window's handle, and that thread's synchronization context. ThreadProc builds the window,
 * records the handle and the context, signals the ManualResetEventSlim it is given, and then
 * blocks in Application.Run. A message filter drops WM_CLOSE and WM_QUIT, so OnDispose ends the
 * window by marshalling ForceClose onto its thread before the base cleanup runs.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Vanara.PInvoke;
using Application = System.Windows.Forms.Application;

namespace GarmeVan.Common.Module.Dispatchers
{
    #region SharedDispatcherInstanceData class

    public partial class SharedWindowDispatcherInstanceData : SharedDispatcherInstanceDataBase<SharedWindowDispatcherInstanceData>, IMessageFilter
    {
        public static SharedWindowDispatcherInstanceData GetOrCreateInstanceData(string name, object usageHint)
        {
            // Matching is by Name alone, so equal names resolve to one instance; the lambda builds
            // a new one keyed by that name.
            return GetOrCreateInstanceData(data => data.Name == name,
                                           () => new SharedWindowDispatcherInstanceData(name),
                                           usageHint);
        }

        public InvisibleWindow Window { get; private set; }

        public IntPtr WindowHandle { get; private set; }

        protected override void ThreadProc(object initializedEvent)
        {
            // Exceptions raised in this thread's message loop propagate instead of going to the
            // WinForms thread-exception handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            Application.AddMessageFilter(this);
            Window = new InvisibleWindow(true, false, InternalName + "Window");
            WindowHandle = Window.Handle;
            SynchronizationContext = SynchronizationContext.Current;
            ((ManualResetEventSlim)initializedEvent).Set();
            Application.Run(Window);
        }

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            var message = (User32.WindowMessage)m.Msg;

            // Returning true removes the message before dispatch, so a plain close request cannot
            // end this window.
            return message == User32.WindowMessage.WM_CLOSE ||
                   message == User32.WindowMessage.WM_QUIT;
        }

        protected override void OnDispose()
        {
            // immediately try to end our GUI
            var tmpWindow = Window;
            // Cleared first so readers of Window see null while the close is still pending.
            Window = null;

            // marshal to thread, if not possible - they closed already -> ignore
            try
            {
                tmpWindow.BeginInvoke(new Action(() => tmpWindow.ForceClose()));
            }
            catch (InvalidOperationException) { }

            // ============================================= only after SynchrnonizationContext is closed we can close our dispatcher etc.
            base.OnDispose();
        }
    }

    #endregion
}
