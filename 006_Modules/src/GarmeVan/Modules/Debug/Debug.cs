/*
 * Tracks whether the debug window and its dev-tools window should be visible and raises an event
 * whenever either flag changes. One lock guards both flags and the window reference. The debug
 * window is created on the application's UI thread the first time it is shown. The window clears
 * its own reference when it closes, so showing it again builds a new one. Dispose closes any open
 * window on that window's dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using DryIoc;
using GarmeVan.Modules.Contracts.Debug;

namespace GarmeVan.Modules.Debug
{
    public class Debug : IDebug
    {
        private readonly IContainer mContainer;
        private readonly object mSync = new object();
        private DebugWindow mDebugWindow;
        private bool mIsDebugDevToolsWindowVisible;
        private bool mIsDebugWindowVisible;
        private event DebugWindowVisibilityChangedEventHandler mDebugWindowVisibilityChanged;
        private event DebugDevToolsWindowVisibilityChangedEventHandler mDebugDevToolsWindowVisibilityChanged;

        public Debug(IContainer container)
        {
            mContainer = container;
        }

        public bool IsDebugWindowVisible
        {
            get
            {
                lock (mSync)
                {
                    return mIsDebugWindowVisible;
                }
            }

            set
            {
                lock (mSync)
                {
                    // Setting the same value again returns early, so repeated assignments raise
                    // the event only once.
                    if (mIsDebugWindowVisible == value)
                    {
                        return;
                    }

                    mIsDebugWindowVisible = value;
                }

                // A window is created only when switching to visible with none open. Hiding just
                // raises the event and leaves the window to the handlers.
                if (mIsDebugWindowVisible && mDebugWindow == null)
                {
                    CreateWindow();
                }

                mDebugWindowVisibilityChanged?.Invoke(mIsDebugWindowVisible);
            }
        }

        public event DebugWindowVisibilityChangedEventHandler DebugWindowVisibilityChanged
        {
            add => mDebugWindowVisibilityChanged += value;
            remove => mDebugWindowVisibilityChanged -= value;
        }

        public bool IsDebugDevToolsWindowVisible
        {
            get
            {
                lock (mSync)
                {
                    return mIsDebugDevToolsWindowVisible;
                }
            }

            set
            {
                lock (mSync)
                {
                    if (mIsDebugDevToolsWindowVisible == value)
                    {
                        return;
                    }

                    mIsDebugDevToolsWindowVisible = value;
                }

                // Unlike the debug window flag, this only raises the event and creates no window.
                mDebugDevToolsWindowVisibilityChanged?.Invoke(mIsDebugDevToolsWindowVisible);
            }
        }

        public event DebugDevToolsWindowVisibilityChangedEventHandler DebugDevToolsWindowVisibilityChanged
        {
            add => mDebugDevToolsWindowVisibilityChanged += value;
            remove => mDebugDevToolsWindowVisibilityChanged -= value;
        }

        public void Dispose()
        {
            // The reference is copied under the lock, but Close runs outside it. Closing fires the
            // Closed handler, which takes the same lock to clear mDebugWindow.
            DebugWindow debugWindow;
            lock (mSync)
            {
                debugWindow = mDebugWindow;
                if (debugWindow == null)
                {
                    return;
                }
            }

            debugWindow.Dispatcher.Invoke(debugWindow.Close);
        }

        private void CreateWindow()
        {
            // Invoke blocks until the window exists on the UI thread, so mDebugWindow is set by
            // the time CreateWindow returns.
            var dispatcher = Application.Current.Dispatcher;
            dispatcher.Invoke(() =>
            {
                var debugWindow = mContainer.New<DebugWindow>();
                // Clearing the reference on close lets the next show through IsDebugWindowVisible
                // create a fresh window.
                debugWindow.Closed += (a, e) =>
                {
                    lock (mSync)
                    {
                        mDebugWindow = null;
                    }
                };
                lock (mSync)
                {
                    mDebugWindow = debugWindow;
                }
            });
        }
    }
}
