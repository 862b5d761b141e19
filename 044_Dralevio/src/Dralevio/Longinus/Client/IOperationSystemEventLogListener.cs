using System;

namespace Dralevio.Longinus.Client
{
    /// <summary>Passes the operating system's event-log entries on to the client's log.</summary>
    public interface IOperationSystemEventLogListener : IDisposable
    {
        void Start();

        bool IsRunning();

        void Stop();

        void Close2();
    }
}
