/*
 * Starts a dedicated STA thread that runs a Windows Forms message loop on an invisible window. The
 * thread's SynchronizationContext is exposed so other code can post work onto it. The constructor
 * blocks until that thread has captured the context. Dispose asks the window, through its own
 * thread, to force-close.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using GarmeVan.Common.Module;

namespace GarmeVan.ScreenReader
{
    public sealed class CustomSynchronizationContext : IDisposable
    {
        InvisibleWindow _invisibleWindow;
        SynchronizationContext _synchronizationContext;
        Thread _thread;

        #region [ Constructor ]
        public CustomSynchronizationContext()
        {
            InitContext(true);
        }
        #endregion
            

        #region [ SynchronizationContext ]
        public SynchronizationContext SynchronizationContext
        {
            get { return _synchronizationContext; }
            protected set { _synchronizationContext = value; }
        }
        #endregion

        #region [ initialize ]
        private void InitContext(bool useSTA)
        {
            using (var manualResetEvt = new ManualResetEventSlim(false))
            {
                _thread = new Thread(ContextThreadMain);
                if (useSTA)
                {
                    _thread.SetApartmentState(ApartmentState.STA);
                }
                _thread.Start(manualResetEvt);
                // Blocks until ContextThreadMain has stored the context. The event is disposed
                // only after Set has run.
                manualResetEvt.Wait();
            }
        }
        #endregion

        #region [ ContextThreadMain ]
        private void ContextThreadMain(object state)
        {
            // Makes exceptions on this loop propagate instead of showing the Windows Forms error
            // dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            _invisibleWindow = new InvisibleWindow(true, false, "GarmeVan.ScreenReader");
            // Read after the window exists, because Windows Forms installs its context on this
            // thread when a control is created.
            SynchronizationContext = SynchronizationContext.Current;
            ((ManualResetEventSlim)state).Set();
            Application.Run(_invisibleWindow);
        }
        #endregion

        #region [ IDisposable ]
        public void Dispose()
        {
            InvisibleWindow tmpWindow = _invisibleWindow;
            // Clearing the field first turns a second Dispose into a no-op.
            _invisibleWindow = null;

            try
            {
                // BeginInvoke throws InvalidOperationException when the window has no handle, for
                // example once it has been destroyed. That case is ignored.
                tmpWindow?.BeginInvoke(((Action)(() => { tmpWindow.ForceClose(); })));
            }
            catch (InvalidOperationException) { }
        }
        #endregion
    }
}
