/*
 * Gives subscribers a callback for each new process reported by a WMI event watcher, exposed
 * mainly through the shared Default instance. Adding a handler under m_syncRoot creates and starts
 * the watcher if none exists yet, using scope and query strings from au.ly. Removing the handler
 * that empties the list disposes the watcher. Each arriving event pulls an embedded
 * ManagementBaseObject out of the event and passes it to every handler. ToProcess then maps such
 * an object to a Process by its id, or to null.
 */
using System;
using System.Management;

namespace GarmeVan.Common.Processes
{
    public class ProcessCreationWatcher : IProcessCreationWatcher
    {
        /// <summary>
        /// Backing instance for Default; the constructor is public, so other independent instances
        /// can still be created.
        /// </summary>
        private static readonly ProcessCreationWatcher s_instance = new ProcessCreationWatcher();

        private ManagementEventWatcher m_watcher;
        private OnNewProcessDetectedEventHandler m_delegate;

        /// <summary>
        /// Held by both event accessors so that updating the handler list and creating or disposing
        /// the watcher happen as one step relative to other subscribe and unsubscribe calls.
        /// </summary>
        private readonly object m_syncRoot = new object();

        static ProcessCreationWatcher()
        {
        }

        public ProcessCreationWatcher()
        {
        }


        public static ProcessCreationWatcher Default
        {
            get { return s_instance; }
        }


        /// <summary>
        /// Lock-free compare-exchange loop: combines a snapshot of the list with the handler and
        /// publishes it only if the field still holds that snapshot; otherwise it retries with the
        /// value another thread stored.
        /// </summary>
        private void AddHandler(OnNewProcessDetectedEventHandler handler)
        {
            OnNewProcessDetectedEventHandler current = m_delegate;
            OnNewProcessDetectedEventHandler previous;
            do
            {
                previous = current;
                var updated = (OnNewProcessDetectedEventHandler) Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref m_delegate, updated, previous);
            } while (!ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Same loop with Delegate.Remove; removing a handler that is not in the list leaves it
        /// unchanged, and removing the last one leaves null.
        /// </summary>
        private void RemoveHandler(OnNewProcessDetectedEventHandler handler)
        {
            OnNewProcessDetectedEventHandler current = m_delegate;
            OnNewProcessDetectedEventHandler previous;
            do
            {
                previous = current;
                var updated = (OnNewProcessDetectedEventHandler) Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref m_delegate, updated, previous);
            } while (!ReferenceEquals(current, previous));
        }

        public event OnNewProcessDetectedEventHandler NewProcessDetected
        {
            add
            {
                lock (m_syncRoot)
                {
                    AddHandler(value);

                    // A watcher is already running from an earlier subscription, so the new
                    // handler simply joins the list.
                    if (m_watcher != null)
                        return;

                    // ManagementEventWatcher takes the scope first and the query second; both come
                    // from au.ly.
                    m_watcher = new ManagementEventWatcher(au.ly(-1790879441), au.ly(-1790879420));
                    m_watcher.EventArrived += Watcher_EventArrived;
                    // Start delivers events asynchronously, so Watcher_EventArrived runs on a
                    // thread other than the subscriber's.
                    m_watcher.Start();
                }
            }
            remove
            {
                lock (m_syncRoot)
                {
                    RemoveHandler(value);

                    // Other handlers remain, so the watcher keeps running.
                    if (m_delegate != null)
                        return;

                    // Null-conditional because a removal can happen when no watcher was ever
                    // created, for example when an unknown handler is removed with no subscribers.
                    m_watcher?.Dispose();
                    m_watcher = null;
                }
            }
        }

        private void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The event property named by au.ly holds the embedded object, which is cast and
            // passed on as is.
            var targetInstance = (ManagementBaseObject) e.NewEvent.Properties[au.ly(-1790884190)].Value;
            // Read without the lock; the null check covers events that arrive after the last
            // handler was removed.
            m_delegate?.Invoke(targetInstance);
        }

        public System.Diagnostics.Process ToProcess(ManagementBaseObject win32Process)
        {
            var result = default(System.Diagnostics.Process);

            try
            {
                // The id property named by au.ly is unboxed as uint and then cast to int; any
                // failure, such as a missing property or a process that has already gone, yields
                // null.
                result =
                    System.Diagnostics.Process.GetProcessById((int) (uint) win32Process.Properties[au.ly(-1790884137)].Value);
            }
            catch
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Lists the method name of each subscribed handler, one per line, or returns an empty
        /// string when there are none.
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();

            if (m_delegate != null)
            {
                foreach (Delegate @delegate in m_delegate.GetInvocationList())
                {
                    builder.AppendLine(@delegate.Method.Name);
                }
            }

            return builder.ToString();
        }
    }
}
