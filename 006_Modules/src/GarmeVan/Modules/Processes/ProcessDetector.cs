/*
 * Raises NewProcess for each process seen while detection is on. Setting AllowDetection to true
 * starts a WMI watcher, whose EventArrived calls ProcessCreated, and then replays every process
 * already running. Setting it to false or calling Dispose disposes the watcher. The watcher field
 * is guarded by one lock, and AllowDetection reports whether it is non-null.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Text;

namespace GarmeVan.Modules.Processes
{
    public class ProcessDetector : IDisposable
    {
        public event NewProcessEventHandler NewProcess;
        private ManagementEventWatcher eventWatcher;
        private readonly object eventWatcherLock = new object();

        public ProcessDetector()
        {
        }

        private void ProcessCreated(object sender, EventArrivedEventArgs args)
        {
            Process process = null;
            // The creation event carries the new Win32_Process as TargetInstance, whose ProcessId
            // is boxed as a uint.
            uint newPID = (uint)((ManagementBaseObject)args.NewEvent.Properties["TargetInstance"].Value).Properties["ProcessId"].Value;
            try
            {
                process = Process.GetProcessById((int)newPID);
            }
            catch
            {
                // GetProcessById throws if no process has that id, for example one that exited
                // before the event was handled, so such events are dropped.
                return;
            }

            if (process != null)
                this.NewProcess?.Invoke(process);
        }

        private void CreateSnapshot()
        {
            // Create events for currently running processes
            foreach (Process p in Process.GetProcesses())
            {
                NewProcess?.Invoke(p);
            }
        }

        public bool AllowDetection
        {
            get { lock (eventWatcherLock) return eventWatcher != null; }
            set
            {
                lock (eventWatcherLock)
                {
                    if (this.AllowDetection == value)
                        return;

                    this.eventWatcher?.Dispose();
                    this.eventWatcher = null;

                    if (value)
                    {
                        this.eventWatcher = new ManagementEventWatcher(StringResolver.GetString(-1889630838), "SELECT * FROM __InstanceCreationEvent WITHIN 0.0001 WHERE TargetInstance ISA \"Win32_Process\"");
                        this.eventWatcher.EventArrived += this.ProcessCreated;
                        this.eventWatcher.Start();
                        // The snapshot runs after Start, so a process created in between is not
                        // missed, though it may be reported twice.
                        this.CreateSnapshot();
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (this.eventWatcherLock)
            {
                this.eventWatcher?.Dispose();
                this.eventWatcher = null;
            }
        }
    }
}
