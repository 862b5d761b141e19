/*
 * Watches window events through native WinEvent hooks and raises them as .NET events.
 * StartObservation installs one hook per requested event kind on a shared dispatcher thread. Each
 * hook's callback keeps only events about a window object itself and passes the handle to
 * NotifyWindowEvent, which asks MustFilter before raising the matching event. The hook list is
 * read or changed only inside dispatcher invocations, and EndObservation or Dispose unhooks every
 * installed hook.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using Vanara.PInvoke;

namespace GarmeVan.Windows
{
    public class WindowObserver : IDisposable
    {
        /// <summary>
        /// Holds every installed hook so that EndObservation can unhook them all; it is only
        /// touched on the dispatcher thread.
        /// </summary>
        readonly List<WinEventHook> eventHooks = new List<WinEventHook>();

        /// <summary>
        /// Return true to suppress the event for that window; with several subscribers, only the
        /// last handler's result counts.
        /// </summary>
        public event WindowObserverMustFilterEventHandler MustFilter;

        public event WindowObserverEventHandler Activated;

        public event WindowObserverEventHandler Created;

        public event WindowObserverEventHandler Destroy;

        public event WindowObserverEventHandler Show;

        public event WindowObserverEventHandler Hide;

        public event WindowObserverEventHandler LocationOrSizeChanged;

        public event WindowObserverEventHandler NameChanged;

        private readonly SharedDispatcher observerDispatcher;
        private readonly uint processId;
        private readonly uint threadId;

        /// <summary>
        /// As SetWinEventHook defines, zero for either id means the hooks receive events from all
        /// processes or all threads.
        /// </summary>
        public WindowObserver(uint processId = 0, uint threadId = 0)
        {
            observerDispatcher = SharedDispatchers.GetSharedDispatcher(WindowNativeConstants.ThreadDispatcherName, WindowNativeConstants.ThreadDispatcherName, false);
            this.processId = processId;
            this.threadId = threadId;
        }

        public void StartObservation(WindowWatchFlags watchFlags)
        {
            // The hooks are set out of context, so Windows delivers their callbacks to the thread
            // that installed them; installing them here routes all callbacks to the dispatcher
            // thread.
            observerDispatcher.Invoke(() =>
            {
                if ((watchFlags & WindowWatchFlags.Activate) == WindowWatchFlags.Activate)
                {
                    // Restoring a window from minimized counts as activation; if MoveOrResize is
                    // also requested, a second hook on the same event raises LocationOrSizeChanged
                    // too.
                    StartEventHook(User32.EventConstant.EVENT_SYSTEM_MINIMIZEEND, p => NotifyWindowEvent(Activated, p, WindowWatchFlags.Activate));
                    StartEventHook(User32.EventConstant.EVENT_SYSTEM_FOREGROUND, p => NotifyWindowEvent(Activated, p, WindowWatchFlags.Activate));
                }

                if ((watchFlags & WindowWatchFlags.Create) == WindowWatchFlags.Create)
                {
                    StartEventHook(User32.EventConstant.EVENT_OBJECT_CREATE, p => NotifyWindowEvent(Created, p, WindowWatchFlags.Create));
                }

                if ((watchFlags & WindowWatchFlags.Destroy) == WindowWatchFlags.Destroy)
                {
                    StartEventHook(User32.EventConstant.EVENT_OBJECT_DESTROY, p => NotifyWindowEvent(Destroy, p, WindowWatchFlags.Destroy));
                }

                if ((watchFlags & WindowWatchFlags.Show) == WindowWatchFlags.Show)
                {
                    StartEventHook(User32.EventConstant.EVENT_OBJECT_SHOW, p => NotifyWindowEvent(Show, p, WindowWatchFlags.Show));
                }

                if ((watchFlags & WindowWatchFlags.Hide) == WindowWatchFlags.Hide)
                {
                    StartEventHook(User32.EventConstant.EVENT_OBJECT_HIDE, p => NotifyWindowEvent(Hide, p, WindowWatchFlags.Hide));
                }

                if ((watchFlags & WindowWatchFlags.NameChange) == WindowWatchFlags.NameChange)
                {
                    StartEventHook(User32.EventConstant.EVENT_OBJECT_NAMECHANGE, p => NotifyWindowEvent(NameChanged, p, WindowWatchFlags.NameChange));
                }

                if ((watchFlags & WindowWatchFlags.MoveOrResize) == WindowWatchFlags.MoveOrResize)
                {
                    StartEventHook(User32.EventConstant.EVENT_SYSTEM_MOVESIZEEND, p => NotifyWindowEvent(LocationOrSizeChanged, p, WindowWatchFlags.MoveOrResize));
                    StartEventHook(User32.EventConstant.EVENT_SYSTEM_MINIMIZEEND, p => NotifyWindowEvent(LocationOrSizeChanged, p, WindowWatchFlags.MoveOrResize));
                    StartEventHook(User32.EventConstant.EVENT_SYSTEM_MINIMIZESTART, p => NotifyWindowEvent(LocationOrSizeChanged, p, WindowWatchFlags.MoveOrResize));
                    StartEventHook(User32.EventConstant.EVENT_OBJECT_LOCATIONCHANGE, p => NotifyWindowEvent(LocationOrSizeChanged, p, WindowWatchFlags.MoveOrResize));
                }
            });
        }

        public void EndObservation()
        {
            observerDispatcher.Invoke(() =>
            {
                foreach (WinEventHook hook in eventHooks)
                {
                    hook.Dispose();
                }

                // The list is cleared so a later StartObservation begins empty and no hook is
                // unhooked twice.
                eventHooks.Clear();
            });
        }

        /// <summary>
        /// Each call installs one hook covering a single event constant, because the range passed
        /// to SetWinEventHook starts and ends on the same value.
        /// </summary>
        void StartEventHook(User32.EventConstant eventConst, Action<HWND> action)
        {
            var winEventProc = new User32.WinEventProc((_, __, hwnd, objectType, childId, ____, _____) =>
            {
                // Drops events about child elements or non-window objects, and events with no
                // handle, keeping only those about the window itself.
                if (objectType != User32.ObjectIdentifier.OBJID_WINDOW || childId != 0 || hwnd == HWND.NULL)
                {
                    return;
                }

                action(hwnd);
            });

            eventHooks.Add(new WinEventHook(processId, threadId, winEventProc, eventConst));
        }

        void NotifyWindowEvent(WindowObserverEventHandler eventHandler, HWND hwnd, WindowWatchFlags windowWatchFlags)
        {
            if (MustFilter != null && MustFilter(hwnd, windowWatchFlags))
            {
                return;
            }

            eventHandler?.Invoke(hwnd, windowWatchFlags);
        }

        public void Dispose()
        {
            // Hooks are removed first because EndObservation still needs the dispatcher, which is
            // disposed next.
            EndObservation();
            observerDispatcher.Dispose();
        }

        sealed class WinEventHook : IDisposable
        {
            private readonly User32.HWINEVENTHOOK eventHookHandle;

            public WinEventHook(uint processId, uint threadId, User32.WinEventProc winEventProc, User32.EventConstant eventValue)
            {
                // The callback delegate is handed to native code, wrapped by
                // CallbackGCCollectPreventer.PreventGCCollect; native code calls it for as long as
                // the hook exists.
                eventHookHandle = User32.SetWinEventHook(eventValue, eventValue, HINSTANCE.NULL, CallbackGCCollectPreventer<User32.WinEventProc>.PreventGCCollect(winEventProc), processId, threadId, User32.WINEVENT.WINEVENT_OUTOFCONTEXT);
            }

            public void Dispose()
            {
                User32.UnhookWinEvent(eventHookHandle);
            }
        }
    }
}
